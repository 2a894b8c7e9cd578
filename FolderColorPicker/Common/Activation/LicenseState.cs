using System;
using ElbeTor.AllaRo;
using ElbeTor.DalriTor.API;

namespace Common.Activation
{
    /// <summary>
    /// The licence states the pop-ups tell apart.
    /// </summary>
    public enum LicenseState
    {
        Activated,
        LicenseExpiresSoon,
        LicenseExpired,
        TrialRunning,
        TrialEnded
    }

    /// <summary>
    /// Reads the licence state from the framework: the IsActivated service, the licence's expiration date and the
    /// trial (started with AllaRoSettings.TrialType when none runs yet). A simulated trial ignores the stored licence
    /// and takes the trial path; it never reports a licence.
    /// </summary>
    public static class LicenseStateReader
    {
        /// <summary>
        /// A licence that ends within this span gets the expiration notice.
        /// </summary>
        public static readonly TimeSpan ExpirationNoticeSpan = TimeSpan.FromDays(7);

        private const int Activated = 1;
        private const int Expired = 2;

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <param name="remaining">What is left of the licence or of the trial; zero once it has ended.</param>
        public static LicenseState Read(bool simulateTrial, out TimeSpan remaining)
        {
            remaining = TimeSpan.Zero;
            var framework = ActivationFramework.Current;
            if (!simulateTrial)
            {
                var isActivated = framework.FindDelegate(DelegateType.IsActivated) as Func<int>;
                var status = isActivated == null ? 0 : isActivated();
                if (status == Expired)
                    return LicenseState.LicenseExpired;
                if (status == Activated)
                {
                    var info = framework.GetLicenseInformation(LicenseInformationKeys.ExpirationDateKey);
                    var expiration = info.Success ? Convert.ToInt64(info.Value) : 0;
                    // 0 means the licence does not expire.
                    if (expiration == 0)
                        return LicenseState.Activated;
                    remaining = Epoch.AddSeconds(expiration) - DateTime.UtcNow;
                    if (remaining <= TimeSpan.Zero)
                    {
                        remaining = TimeSpan.Zero;
                        return LicenseState.LicenseExpired;
                    }
                    return remaining < ExpirationNoticeSpan ? LicenseState.LicenseExpiresSoon : LicenseState.Activated;
                }
            }

            // No licence: the trial runs from the first start; a trial already started is kept.
            framework.Trial(AllaRoSettings.TrialType);
            var getTrial = framework.FindDelegate(DelegateType.GetTrial) as Func<Tuple<int, int>>;
            var trial = getTrial == null ? Tuple.Create(0, 0) : getTrial();
            remaining = TimeSpan.FromSeconds(Math.Max(0, trial.Item1 - trial.Item2));
            return remaining > TimeSpan.Zero ? LicenseState.TrialRunning : LicenseState.TrialEnded;
        }

        /// <summary>
        /// True once the trial or the licence has ended: the program then does no work.
        /// </summary>
        public static bool HasEnded(LicenseState state)
        {
            return state == LicenseState.TrialEnded || state == LicenseState.LicenseExpired;
        }
    }
}
