using System;
using CleanMyPC.Common;
using CleanMyPCService.ReminderWatchers.Utilities;

namespace CleanMyPCService.ReminderWatchers.Controller
{
	/// <summary>
	/// Decides for the watchers whether a reminder may open now and whether their background
	/// scans are due, from what ReminderSettings records between runs.
	/// </summary>
	public class RemindersSynchronizationResolver
	{
		/// <summary>
		/// A background registry scan runs at most once in this time.
		/// </summary>
		public static readonly TimeSpan RegistryScanInterval = TimeSpan.FromDays(7);

		/// <summary>
		/// The installed programs are counted at most once in this time.
		/// </summary>
		public static readonly TimeSpan UninstallerScanInterval = TimeSpan.FromDays(1);

		public bool GetIsCanRaiseReminder()
		{
			return WatcherUtilities.GetIsCanRaiseReminder();
		}

		public bool ShouldRaiseRegistryErrorsReminder()
		{
			return DateTime.Now - ReminderSettings.Current.BackgroundRegistryLastScannedDate >= RegistryScanInterval;
		}

		/// <summary>
		/// The uninstaller reminder is shown once; until then the programs are counted again when
		/// the last count is older than the interval.
		/// </summary>
		public bool ShouldRaiseUninstallerReminder(DateTime lastScanned)
		{
			return !ReminderSettings.Current.UninstallerFirstUseReminderWasShown
				&& DateTime.Now - lastScanned >= UninstallerScanInterval;
		}
	}
}
