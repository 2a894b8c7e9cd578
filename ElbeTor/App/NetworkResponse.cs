/*
 * Defines the shapes that Newtonsoft.Json fills from a reply. ServerResponse carries an error code
 * plus an ErrorInfo block and a LicenseInfo block, each of which may be absent. Every member uses
 * NullValueHandling.Ignore, so a JSON null leaves the field at its default instead of failing to
 * convert into a non-nullable type. ActivationClient also reads a stored LicenseInfo on its own to
 * get its two identifiers.
 */
using Newtonsoft.Json;

namespace App
{
    [JsonObject]
    internal class ServerResponse
    {
        /// <summary>
        /// Stays 0 when the key is absent or null, so 0 cannot be told apart from a missing code.
        /// </summary>
        [JsonProperty("error_code", NullValueHandling = NullValueHandling.Ignore)]
        public int ErrorCode;
        [JsonProperty("error_info", NullValueHandling = NullValueHandling.Ignore)]
        public ErrorInfo ErrorDetails;
        /// <summary>
        /// Stays null unless the reply contains a license object.
        /// </summary>
        [JsonProperty("license", NullValueHandling = NullValueHandling.Ignore)]
        public LicenseInfo License;
    }

    [JsonObject]
    internal class ErrorInfo
    {
        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title;
        [JsonProperty("localized_title", NullValueHandling = NullValueHandling.Ignore)]
        public string LocalizedTitle;
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message;
        [JsonProperty("localized_message", NullValueHandling = NullValueHandling.Ignore)]
        public string LocalizedMessage;
        [JsonProperty("language", NullValueHandling = NullValueHandling.Ignore)]
        public string Language;
    }

    [JsonObject("license")]
    internal class LicenseInfo
    {
        [JsonProperty("bundle_id", NullValueHandling = NullValueHandling.Ignore)]
        public string BundleId;
        /// <summary>
        /// Both identifiers are nullable longs, so a missing value stays null; ActivationClient
        /// hands them on to the next request when its status is set.
        /// </summary>
        [JsonProperty("activation_id", NullValueHandling = NullValueHandling.Ignore)]
        public long? ActivationId;
        [JsonProperty("license_id", NullValueHandling = NullValueHandling.Ignore)]
        public long? LicenseId;
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name;
        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
        public string Email;
        /// <summary>
        /// Unlike the subscription and connection fields below, these three dates are plain ints,
        /// so an absent or null date reads as 0.
        /// </summary>
        [JsonProperty("order_date", NullValueHandling = NullValueHandling.Ignore)]
        public int OrderDate;
        [JsonProperty("activation_date", NullValueHandling = NullValueHandling.Ignore)]
        public int ActivationDate;
        [JsonProperty("expiration_date", NullValueHandling = NullValueHandling.Ignore)]
        public int ExpirationDate;
        [JsonProperty("expiration_version", NullValueHandling = NullValueHandling.Ignore)]
        public string ExpirationVersion;
        [JsonProperty("activation_tag", NullValueHandling = NullValueHandling.Ignore)]
        public string ActivationTag;
        /// <summary>
        /// Nullable, so null separates a flag the server never sent from an explicit 0.
        /// </summary>
        [JsonProperty("beta_only", NullValueHandling = NullValueHandling.Ignore)]
        public int? BetaOnly;
        [JsonProperty("subscription", NullValueHandling = NullValueHandling.Ignore)]
        public int? Subscription;
        [JsonProperty("subscription_update_date", NullValueHandling = NullValueHandling.Ignore)]
        public int? SubscriptionUpdateDate;
        [JsonProperty("subscription_expiration_date", NullValueHandling = NullValueHandling.Ignore)]
        public int? SubscriptionExpirationDate;
        [JsonProperty("last_connection_date", NullValueHandling = NullValueHandling.Ignore)]
        public int? LastConnectionDate;
        /// <summary>
        /// Kept as the server sends it.
        /// </summary>
        [JsonProperty("hash2", NullValueHandling = NullValueHandling.Ignore)]
        public string Hash2;
    }
}
