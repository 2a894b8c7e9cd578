/*
 * A bug report serialized to JSON with Json.NET under snake_case and camelCase keys. Json.NET
 * includes these internal properties because each one carries JsonProperty. Most fields are left
 * out of the output when null.
 */
using Newtonsoft.Json;

namespace App
{
    [JsonObject]
    internal class BugReportPayload
    {
        [JsonProperty("email", NullValueHandling=NullValueHandling.Ignore)]
        internal string email { get; set; }
        [JsonProperty("user", NullValueHandling=NullValueHandling.Ignore)]
        internal string user { get; set; }
        [JsonProperty("appName", NullValueHandling=NullValueHandling.Ignore)]
        internal string appName { get; set; }
        [JsonProperty("appVer", NullValueHandling=NullValueHandling.Ignore)]
        internal string appVer { get; set; }
        [JsonProperty("report_type", NullValueHandling=NullValueHandling.Ignore)]
        internal string report_type { get; set; }
        [JsonProperty("desc", NullValueHandling=NullValueHandling.Ignore)]
        internal string desc { get; set; }
        [JsonProperty("date", NullValueHandling=NullValueHandling.Ignore)]
        internal string date { get; set; }
        /// <summary>
        /// Log, preferences and sysinfo have no NullValueHandling of their own, so they follow the
        /// serializer's setting. Under Json.NET's default, an unset value is written as "log":
        /// null, whereas an unset email is left out of the output entirely.
        /// </summary>
        [JsonProperty("log")]
        internal string log { get; set; }
        [JsonProperty("preferences")]
        internal string preferences { get; set; }
        [JsonProperty("sysinfo")]
        internal string sysinfo { get; set; }
        [JsonProperty("issue_data", NullValueHandling=NullValueHandling.Ignore)]
        internal string issue_data { get; set; }
        [JsonProperty("app_rating", NullValueHandling=NullValueHandling.Ignore)]
        internal string app_rating { get; set; }
        [JsonProperty("additional_info", NullValueHandling=NullValueHandling.Ignore)]
        internal string additional_info { get; set; }
    }
}
