/*
 * Holds an activation error read from or written to JSON: a title, a message, localized versions
 * of each and a language, each field mapped to a snake_case key.
 */
using Newtonsoft.Json;
using System.Windows;

namespace ElbeTor.DalriTor.InternetHelper
{
    [JsonObject]
    class ActivationErrorInfo
    {
        /// <summary>
        /// Ignore leaves null fields out when writing and skips JSON nulls when reading.
        /// </summary>
        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string title;

        [JsonProperty("localized_title", NullValueHandling = NullValueHandling.Ignore)]
        public string localized_title;

        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string message;

        [JsonProperty("localized_message", NullValueHandling = NullValueHandling.Ignore)]
        public string localized_message;

        [JsonProperty("language", NullValueHandling = NullValueHandling.Ignore)]
        public string language;
    }
}
