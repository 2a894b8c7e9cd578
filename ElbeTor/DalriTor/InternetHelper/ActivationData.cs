/*
 * Defines the JSON body of an activation request, serialized with Newtonsoft.Json. Newtonsoft
 * writes these internal properties only because each one carries JsonProperty. Every property with
 * NullValueHandling.Ignore is left out of the JSON while it is null, so a request carries only the
 * fields that were set.
 */
using Newtonsoft.Json;

namespace ElbeTor.DalriTor.InternetHelper
{
    internal class ActivationData
    {
        [JsonProperty("action", NullValueHandling = NullValueHandling.Ignore)]
        internal int? action { get; set; }
        /// <summary>
        /// key has no NullValueHandling setting, so it is always written and appears as null when
        /// unset; identifier1 behaves the same way.
        /// </summary>
        [JsonProperty("key")]
        internal string key { get; set; }
        [JsonProperty("activation_id", NullValueHandling = NullValueHandling.Ignore)]
        internal long? activation_id { get; set; }
        [JsonProperty("license_id", NullValueHandling = NullValueHandling.Ignore)]
        internal long? license_id { get; set; }
        [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
        internal string version { get; set; }
        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
        internal string email { get; set; }
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        internal string name { get; set; }
        [JsonProperty("identifier1")]
        internal string identifier1 { get; set; }
        [JsonProperty("identifier2", NullValueHandling = NullValueHandling.Ignore)]
        internal string identifier2 { get; set; }

        [JsonProperty("reactivation", NullValueHandling = NullValueHandling.Ignore)]
        internal string reactivation { get; set; }

        [JsonProperty("reactivation_identifier", NullValueHandling = NullValueHandling.Ignore)]
        internal string reactivation_identifier { get; set; }

        [JsonProperty("additional", NullValueHandling = NullValueHandling.Ignore)]
        internal AdditionalActivationData additional { get; set; }
    }

    [JsonObject("additional")]
    internal class AdditionalActivationData
    {
        /// <summary>
        /// keep_up_to_date is a non-nullable int, so whenever additional is set it always carries a
        /// number, 0 if never assigned.
        /// </summary>
        [JsonProperty("keep_up_to_date")]
        internal int keep_up_to_date { get; set; }
    }
}
