/*
 * Holds the block that ActivationRequest serializes under its additional key, and keeps
 * keep_up_to_date as an integer field in the JSON.
 */
using Newtonsoft.Json;

namespace App
{
    [JsonObject("additional")]
    internal class AdditionalInfo
    {
        public AdditionalInfo()
        {
        }

        [JsonProperty("keep_up_to_date")]
        internal int keep_up_to_date
        {
            get
            {
                return this.m_keep_up_to_date;
            }
            set
            {
                this.m_keep_up_to_date = value;
            }
        }

        private int m_keep_up_to_date;
    }
}
