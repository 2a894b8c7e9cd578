/*
 * Groups trial options as five boolean flags and one long period value, all plain auto-properties
 * on a value type.
 */
namespace ElbeTor.VelvoDor.InternetHelper
{
  internal struct TrialType
  {
    public bool DMTrialDay { get; set; }
    public bool DMTrialWeek { get; set; }
    public bool DMTrialTwoWeeks { get; set; }
    public bool DMTrialMonth { get; set; }
    public bool DMCustom { get; set; }
    public long DMTrialPeriond { get; set; }
  }
}
