/*
 * Feedback form state that Json.NET can serialize, since every property is marked with
 * JsonProperty. Unset strings and the list are written as null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace ElbeTor.FensaNor.Data
{
    public class FeedbackFormData
    {
        [JsonProperty]
        public string UserName { get; set; }

        [JsonProperty]
        public string UserEmail { get; set; }

        [JsonProperty]
        public string Description { get; set; }

        /// <summary>
        /// These are plain ints with no range check here, so any value, including zero or a
        /// negative, is stored and serialized as given.
        /// </summary>
        [JsonProperty]
        public int FeedbackType { get; set; }

        [JsonProperty]
        public int Rating { get; set; }

        [JsonProperty]
        public bool SendAnonymousInfo { get; set; }

        [JsonProperty]
        public bool IsSuccessful { get; set; }

        [JsonProperty]
        public bool IsFromClose { get; set; }

        [JsonProperty]
        public string Hash { get; set; }

        /// <summary>
        /// Stays null, not empty, until assigned.
        /// </summary>
        [JsonProperty]
        public List<string> AttachedFiles { get; set; }
    }
}
