using System.IO;

namespace CleanMyPC.Common
{
	/// <summary>
	/// The suite's user settings, kept in one XML file. Current is read from the file on first
	/// use; Invalidate drops it, so the next Current reads what other processes have saved.
	/// </summary>
	public partial class UserSettings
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

		public bool RegularDiscountNotificationShown { get; set; }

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
