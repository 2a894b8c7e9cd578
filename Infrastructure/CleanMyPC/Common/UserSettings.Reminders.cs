namespace CleanMyPC.Common
{
	/// <summary>
	/// The settings the reminder pop-ups read and write.
	/// </summary>
	public partial class UserSettings
	{
		/// <summary>
		/// A count of actions kept for this process only; it is not saved.
		/// </summary>
		public static long CountOfActions { get; set; }

		/// <summary>
		/// The language of the user interface, by its English name ("English", "German", ...).
		/// </summary>
		public string InterfaceLanguage { get; set; } = "English";

		/// <summary>
		/// Bytes freed by all cleans so far.
		/// </summary>
		public long TotalCleaned { get; set; }

		/// <summary>
		/// Bytes freed by the last clean.
		/// </summary>
		public long LastTimeCleaned { get; set; }
	}
}
