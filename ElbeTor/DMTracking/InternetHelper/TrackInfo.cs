/*
 * Defines the JSON payload of usage tracking data: launch count, activation status, install flag
 * and optional trial timing, all written under snake_case names.
 */
using Newtonsoft.Json;

namespace ElbeTor.DMTracking.InternetHelper
{
    [JsonObject]
    internal class TrackInfo
    {
        #region App

        [JsonProperty("dm_launch_count")]
        internal int dm_launch_count { get; set; }

        [JsonProperty("dm_activation_status")]
        internal int dm_activation_status { get; set; }

        #endregion

        #region Trial
        /// <summary>
        /// Ignoring nulls means a TrackInfo without trial data is serialized with no dm_trial_info
        /// key rather than with a null value.
        /// </summary>
        [JsonProperty("dm_trial_info", NullValueHandling = NullValueHandling.Ignore)]
        internal TrialInfo dm_trial_info { get; set; }
        #endregion


        #region Updates
        [JsonProperty("dm_is_install")]
        internal int dm_is_install { get; set; }
        #endregion
    }

    [JsonObject("dm_trial_info")]
    internal class TrialInfo
    {
        /// <summary>
        /// The three trial values are long rather than int.
        /// </summary>
        [JsonProperty("dm_trial_start")]
        internal long dm_trial_start { get; set; }

        [JsonProperty("dm_trial_end")]
        internal long dm_trial_end { get; set; }

        [JsonProperty("dm_trial_current")]
        internal long dm_trial_current { get; set; }
    }
}
