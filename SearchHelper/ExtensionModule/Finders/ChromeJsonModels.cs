using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SearchHelper.ExtensionModule.Finders
{
    /// <summary>
    /// The parts of a browser profile's Preferences file that name its account.
    /// </summary>
    public class ChromePreferences
    {
        [JsonProperty("account_info")]
        public List<ChromeAccountInfoPreferences> AccountInfos { get; set; }
    }

    public class ChromeAccountInfoPreferences
    {
        [JsonProperty("full_name")]
        public string FullName { get; set; }

        [JsonProperty("account_id")]
        public string AccountId { get; set; }
    }

    /// <summary>
    /// The profile names kept in the browser's Local State file, keyed by profile folder name.
    /// </summary>
    public class ChromeLocalState
    {
        [JsonProperty("profile")]
        public ChromeLocalStateInfoCaches InfoCaches { get; set; }
    }

    public class ChromeLocalStateInfoCaches
    {
        [JsonProperty("info_cache")]
        public Dictionary<string, ChromeLocalStateProfile> Profiles { get; set; }
    }

    public class ChromeLocalStateProfile
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// An extension's manifest.json.
    /// </summary>
    public class ManifestJson
    {
        public string Name { get; set; }

        [JsonProperty("default_locale")]
        public string DefaultLocale { get; set; }

        [JsonConverter(typeof(ManifestIconsConverter))]
        public List<ManifestIcon> Icons { get; set; }
    }

    public class ManifestIcon
    {
        public int Resolution { get; set; }
        public string Path { get; set; }
    }

    /// <summary>
    /// Reads the manifest's "icons" object, such as {"16":"a.png","128":"b.png"}, as a list.
    /// Keys that are not numbers are skipped.
    /// </summary>
    public class ManifestIconsConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<ManifestIcon>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var icons = new List<ManifestIcon>();

            if (JToken.Load(reader) is JObject iconsObject)
            {
                foreach (JProperty property in iconsObject.Properties())
                {
                    if (int.TryParse(property.Name, out int resolution) && property.Value.Type == JTokenType.String)
                        icons.Add(new ManifestIcon { Resolution = resolution, Path = property.Value.Value<string>() });
                }
            }

            return icons;
        }

        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
