namespace ElbeTor.DalriTor.UI.Localization
{
    /// <summary>
    /// The trial page's "n days/hours left" text.
    /// </summary>
    public static class TrialTimeFormatter
    {
        public static string Format(int count, bool useDays, bool useHours)
        {
            return PluralRule.GetPluralStringForDays(count, useDays, useHours);
        }
    }
}
