namespace WatchersReminder.Data
{
	/// <summary>
	/// The first command-line argument of the reminder program, naming the reminder to show.
	/// </summary>
	public static class ReminderType
	{
		public const string KRegistryCount = "FailedRegistryLaunchFreeIssuesFound";

		public const string KUninstallerCount = "UninstallerFirstUseReminder";

		public const string KRegularDiscount = "RegularDiscountReminder";
	}
}
