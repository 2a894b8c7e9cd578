/*
 * Describes the kind of trial with five flags and a custom period. Each flag setter clears the
 * other four flags before storing its own value, so after any assignment at most one flag is true.
 * Clearing happens even when the assigned value is false, so setting DMTrialWeek = true and then
 * DMTrialDay = false leaves every flag false. DMCustom also resets the period, so a custom trial
 * is set up in order: first DMCustom, then DMTrialPeriod.
 */
using System.Windows;
using System.Windows.Controls;

using ElbeTor.AllaRo;


namespace ElbeTor.AllaRo
{
    /// <summary>
    /// This is a value type, so AllaRoSettings.TrialType returns a copy. Change a local
    /// instance and assign it back whole. The default has every flag false and a period of 0.
    /// </summary>
    public struct TrialType
    {
        private bool _DMTrialDay;
        private bool _DMTrialWeek;
        private bool _DMTrialTwoWeeks;
        private bool _DMTrialMonth;
        private bool _DMCustom;

        /// <summary>
        /// Only the DMCustom setter touches this field. The other flag setters leave any earlier
        /// period in place.
        /// </summary>
        private long _DMTrialPeriod;

        public bool DMTrialDay
        {
            get
            {
                return _DMTrialDay;
            }
            set
            {
                _DMTrialWeek = false;
                _DMTrialTwoWeeks = false;
                _DMTrialMonth = false;
                _DMCustom = false;

                _DMTrialDay = value;
            }
        }

        public bool DMTrialWeek
        {
            get
            {
                return _DMTrialWeek;
            }
            set
            {
                _DMTrialDay = false;
                _DMTrialTwoWeeks = false;
                _DMTrialMonth = false;
                _DMCustom = false;

                _DMTrialWeek = value;
            }
        }

        public bool DMTrialTwoWeeks
        {
            get
            {
                return _DMTrialTwoWeeks;
            }
            set
            {
                _DMTrialDay = false;
                _DMTrialWeek = false;
                _DMTrialMonth = false;
                _DMCustom = false;

                _DMTrialTwoWeeks = value;
            }
        }

        public bool DMTrialMonth
        {
            get
            {
                return _DMTrialMonth;
            }
            set
            {
                _DMTrialDay = false;
                _DMTrialWeek = false;
                _DMTrialTwoWeeks = false;
                _DMCustom = false;

                _DMTrialMonth = value;
            }
        }

        public bool DMCustom
        {
            get
            {
                return _DMCustom;
            }
            set
            {
                _DMTrialDay = false;
                _DMTrialWeek = false;
                _DMTrialTwoWeeks = false;
                _DMTrialMonth = false;

                // The period is reset even when DMCustom is set to false. If DMTrialPeriod is
                // assigned before this setter runs, the period is lost.
                _DMTrialPeriod = 0;
                _DMCustom = value;

            }
        }

        public long DMTrialPeriod
        {
            get
            {
                return _DMTrialPeriod;
            }
            set
            {
                // Any long is accepted, including zero and negative values; no range is checked.
                _DMTrialPeriod = value;
            }
        }
    }
}
