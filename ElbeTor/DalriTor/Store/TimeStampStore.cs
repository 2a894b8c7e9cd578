using System;
using System.Globalization;

namespace ElbeTor.DalriTor.Store
{
    /// <summary>
    /// Trial time stamps in the protected ValueStore: the trial end and its length, in seconds
    /// since 1970-01-01 UTC. Once saved they are kept (a trial cannot be started again) unless
    /// rewrite is asked for.
    /// </summary>
    internal sealed class TimeStampStore : ITimeStampStore
    {
        private const string EndKey = "dm_trial_end";
        private const string PeriodKey = "dm_trial_period";

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static TimeStampStore _current;
        public static TimeStampStore Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new TimeStampStore();
                }
                return _current;
            }
        }

        /// <summary>
        /// (trial end, trial length); (0, 0) when no trial was started.
        /// </summary>
        public Tuple<long, long> LoadData()
        {
            long end, period;
            if (long.TryParse(ValueStore.Current.LoadData(EndKey).Item2, NumberStyles.Integer, CultureInfo.InvariantCulture, out end) &&
                long.TryParse(ValueStore.Current.LoadData(PeriodKey).Item2, NumberStyles.Integer, CultureInfo.InvariantCulture, out period))
                return Tuple.Create(end, period);
            return Tuple.Create(0L, 0L);
        }

        public void ExpireTrial()
        {
            var data = LoadData();
            SaveData(Now(), data.Item2, true);
        }

        public void SaveData(long timeStamp, long period, bool rewrite = false)
        {
            if (!rewrite && LoadData().Item1 != 0)
                return;
            ValueStore.Current.SaveData(EndKey, timeStamp.ToString(CultureInfo.InvariantCulture), true);
            ValueStore.Current.SaveData(PeriodKey, period.ToString(CultureInfo.InvariantCulture), true);
        }

        /// <summary>
        /// Seconds left; 0 when the trial ended or was never started.
        /// </summary>
        public long GetTrialTimeRemained()
        {
            var data = LoadData();
            return data.Item1 == 0 ? 0 : Math.Max(0, data.Item1 - Now());
        }

        public DateTime UtcNow()
        {
            return DateTime.UtcNow;
        }

        internal long Now()
        {
            return (long)(UtcNow() - Epoch).TotalSeconds;
        }
    }
}
