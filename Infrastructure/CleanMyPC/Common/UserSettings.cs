using System.IO;

namespace CleanMyPC.Common
{
	/// <summary>
	/// The suite's user settings, kept in one XML file. Current is read from the file on first
	/// use; Invalidate drops it, so the next Current reads what other processes have saved.
	/// </summary>
	public class UserSettings
	{
		private static readonly object currentLock = new object();
		private static UserSettings current;

		public static string FilePath { get; set; } = Path.Combine(SettingsFile.Folder, "UserSettings.xml");

		public static UserSettings Current
		{
			get
			{
				lock (currentLock)
				{
					return current ?? (current = SettingsFile.Load<UserSettings>(FilePath));
				}
			}
		}

		/// <summary>
		/// A count of actions kept for this process only; it is not saved.
		/// </summary>
		public static long CountOfActions { get; set; }

		public bool RegularDiscountNotificationShown { get; set; }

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

		public void Invalidate()
		{
			lock (currentLock)
			{
				current = null;
			}
		}

		/// <summary>
		/// Writes these values to the file; with createFolder the settings folder is made first
		/// when it is missing.
		/// </summary>
		public bool Save(bool createFolder)
		{
			return SettingsFile.Save(FilePath, this, createFolder);
		}
	}
}
