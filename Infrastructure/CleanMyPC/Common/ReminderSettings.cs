using System;
using System.IO;

namespace CleanMyPC.Common
{
	/// <summary>
	/// What the reminder watchers record between runs, kept in one XML file beside the user
	/// settings. Current is read from the file on first use; Invalidate drops it, so the next
	/// Current reads what other processes have saved.
	/// </summary>
	public class ReminderSettings
	{
		private static readonly object currentLock = new object();
		private static ReminderSettings current;

		public static string FilePath { get; set; } = Path.Combine(SettingsFile.Folder, "ReminderSettings.xml");

		public static ReminderSettings Current
		{
			get
			{
				lock (currentLock)
				{
					return current ?? (current = SettingsFile.Load<ReminderSettings>(FilePath));
				}
			}
		}

		public DateTime BackgroundRegistryLastScannedDate { get; set; }

		public bool UninstallerFirstUseReminderWasShown { get; set; }

		public void Invalidate()
		{
			lock (currentLock)
			{
				current = null;
			}
		}

		public bool Save()
		{
			return SettingsFile.Save(FilePath, this, true);
		}
	}
}
