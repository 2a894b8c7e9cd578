/*
 * Holds one feedback report as flat string fields that Json.NET maps to fixed JSON keys; every
 * value, even the date and rating, is carried as text.
 */
using Newtonsoft.Json;

namespace ElbeTor.FensaNor.Data
{
    /// <summary>
    /// Json.NET picks up these internal properties because each one carries a JsonProperty
    /// attribute.
    /// </summary>
    [JsonObject]
    class FeedbackData
    {
        /// <summary>
        /// Keys set to ignore nulls are left out of the JSON entirely when the property is null.
        /// </summary>
        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
        internal string email { get; set;}

        [JsonProperty("user", NullValueHandling = NullValueHandling.Ignore)]
        internal string user { get; set; }

        [JsonProperty("appName", NullValueHandling = NullValueHandling.Ignore)]
        internal string appName { get; set; }

        [JsonProperty("appVer", NullValueHandling = NullValueHandling.Ignore)]
        internal string appVer { get; set; }

        [JsonProperty("report_type", NullValueHandling = NullValueHandling.Ignore)]
        internal string report_type { get; set; }

        [JsonProperty("desc", NullValueHandling = NullValueHandling.Ignore)]
        internal string desc { get; set; }

        [JsonProperty("date", NullValueHandling = NullValueHandling.Ignore)]
        internal string date { get; set; }

        /// <summary>
        /// With no NullValueHandling here, log, preferences and sysinfo are written even when null,
        /// as JSON null, unless the serializer settings say otherwise.
        /// </summary>
        [JsonProperty("log")]
        internal string log { get; set; }

        [JsonProperty("preferences")]
        internal string preferences { get; set; }

        [JsonProperty("sysinfo")]
        internal string sysinfo { get; set; }

        [JsonProperty("issue_data",NullValueHandling = NullValueHandling.Ignore)]
        internal string issue_data { get; set; }

        [JsonProperty("app_rating", NullValueHandling = NullValueHandling.Ignore)]
        internal string app_rating { get; set; }

        [JsonProperty("additional_info", NullValueHandling = NullValueHandling.Ignore)]
        internal string additional_info { get; set; }


    }
}
