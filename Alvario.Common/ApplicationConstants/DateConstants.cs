using System;

namespace Alvario.Common.ApplicationConstants
{
    /// <summary>
    /// Campaign dates. The dates of the anniversary campaign are product data that are not in the
    /// repository: the host sets them, and until then the campaign never runs.
    /// </summary>
    public static class DateConstants
    {
        public static DateTime ZenmeLioAnniversaryCampaignBegin { get; set; }

        public static DateTime ZenmeLioAnniversaryCampaignEnd { get; set; }

        public static bool IsNowAtDate(DateTime date)
        {
            return DateTime.Now.Date == date.Date;
        }

        /// <summary>
        /// True from the begin date to the end date, both days included.
        /// </summary>
        public static bool IsInZenmeLioAnniversaryCampaign()
        {
            var today = DateTime.Now.Date;
            return today >= ZenmeLioAnniversaryCampaignBegin.Date && today <= ZenmeLioAnniversaryCampaignEnd.Date;
        }
    }
}
