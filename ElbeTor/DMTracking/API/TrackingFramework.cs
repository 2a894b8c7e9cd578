using System;
using System.IO;
using System.Text;
using ElbeTor.AllaRo;
using ElbeTor.DalriTor.API;
using ElbeTor.DalriTor.Store;
using ElbeTor.DMTracking.InternetHelper;
using Newtonsoft.Json;

namespace ElbeTor.DMTracking.API
{
    using InternetHelper = ElbeTor.VelvoDor.InternetHelper.InternetHelper;

    /// <summary>
    /// Launch tracking: each start is counted in the protected store and described by a TrackInfo
    /// (launches, activation status, trial window, first install) and posted, in the background, to
    /// AllaRoSettings.TrackingURL when it is set; a failure is ignored.
    /// </summary>
    public class TrackingFramework
    {
        private const string LaunchCountKey = "dm_launch_count";

        private static TrackingFramework _current;

        private TrackingFramework()
        {
        }

        public static TrackingFramework Current
        {
            get
            {
                if (_current == null)
                    _current = new TrackingFramework();
                return _current;
            }
        }

        public void ApplicationStarted()
        {
            // The launch is counted before anything is posted, so it is stored even when no
            // tracking URL is set or the post fails. Item2 is the value sent as the launch count.
            var launches = ValueStore.Current.IncrementValue(LaunchCountKey, 1);
            // Find always returns a Func<int> for IsActivated, so the cast is not null here. The
            // status is 0, 1 or 2 (NotActivated, Activated, Expired).
            var isActivated = ActivationFramework.Current.FindDelegate(DelegateType.IsActivated) as Func<int>;
            var info = new TrackInfo
            {
                dm_launch_count = launches.Item2,
                dm_activation_status = isActivated(),
                dm_is_install = AllaRoSettings.IsFirstRun ? 1 : 0
            };
            var trial = TimeStampStore.Current.LoadData();
            // The stamps are (trial end, trial length) in seconds, and an end of 0 means no trial
            // was started. An end of 1,604,800 with a length of 604,800 gives a start of
            // 1,000,000.
            if (trial.Item1 != 0)
            {
                info.dm_trial_info = new ElbeTor.DMTracking.InternetHelper.TrialInfo
                {
                    dm_trial_start = trial.Item1 - trial.Item2,
                    dm_trial_end = trial.Item1,
                    dm_trial_current = TimeStampStore.Current.Now()
                };
            }
            // The reply goes into a MemoryStream that nothing reads.
            if (!string.IsNullOrEmpty(AllaRoSettings.TrackingURL))
                new InternetHelper { ContentType = "application/json" }.PostToStream(AllaRoSettings.TrackingURL,
                    Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(info)), new MemoryStream());
        }
    }
}
