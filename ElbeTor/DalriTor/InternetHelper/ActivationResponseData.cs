/*
 * Receives a deserialized JSON reply; because of NullValueHandling.Ignore, an absent or null
 * error_code, error_info or license leaves the field at its initializer, so errorCode then reads
 * 0.
 */
using Newtonsoft.Json;

namespace ElbeTor.DalriTor.InternetHelper
{
    [JsonObject]
    internal class ActivationResponseData
    {
        [JsonProperty("error_code", NullValueHandling = NullValueHandling.Ignore)]
        public int errorCode = 0;

        [JsonProperty("error_info", NullValueHandling = NullValueHandling.Ignore)]
        public ActivationErrorInfo errorInfo = null;

        [JsonProperty("license", NullValueHandling = NullValueHandling.Ignore)]
        public LicenseData2 license = null;
    }
}
