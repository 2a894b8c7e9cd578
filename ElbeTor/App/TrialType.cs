/*
 * Mutable value type that holds five independent trial flags and a period value. Nothing in the
 * struct ensures that only one flag is set. DMTrialPeriond is a plain long whose unit is not
 * defined here.
 */
namespace App
{
    /// <summary>
    /// As a struct it is copied on assignment, so a setter called on a copy does not change the
    /// original.
    /// </summary>
    internal struct TrialType
    {
        private bool trialDay;
        private bool trialWeek;
        private bool trialTwoWeeks;
        private bool trialMonth;
        private bool custom;
        private long trialPeriod;

        public bool DMTrialDay
        {
            get { return trialDay; }
            set { trialDay = value; }
        }

        public bool DMTrialWeek
        {
            get { return trialWeek; }
            set { trialWeek = value; }
        }

        public bool DMTrialTwoWeeks
        {
            get { return trialTwoWeeks; }
            set { trialTwoWeeks = value; }
        }

        public bool DMTrialMonth
        {
            get { return trialMonth; }
            set { trialMonth = value; }
        }

        public bool DMCustom
        {
            get { return custom; }
            set { custom = value; }
        }

        public long DMTrialPeriond
        {
            get { return trialPeriod; }
            set { trialPeriod = value; }
        }
    }
}
