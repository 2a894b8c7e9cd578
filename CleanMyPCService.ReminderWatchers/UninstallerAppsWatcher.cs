/*
 * Polls every two minutes whether to remind the user about installed applications, and after one
 * qualifying scan it shows that reminder and switches itself off. The timer callback checks the
 * stopped flag and the resolver, passing the resolver the time of the watcher's own last scan. It
 * then starts an asynchronous listing of installed programs, whose result arrives in
 * OnApplicationsScanned on a continuation. Unlike the registry watcher, the callback rearms the
 * timer in finally whether or not it started a scan, so a later tick may begin another listing
 * while one is still running. OnApplicationsScanned sets the stopped flag itself after launching
 * the reminder, which ends polling until Start is called again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CleanMyPC;
using Alvario.Common;
using Alvario.Common.Helper;
using Alvario.Infrastructure.Interfaces;
using Alvario.Modules.Logging.Loggers;
using Alvario.Modules.Uninstall.Explorer;
using CleanMyPC.Common;
using Unity;
using CleanMyPCService.Helpers;
using CleanMyPCService.ReminderWatchers.Controller;
using CleanMyPCService.ReminderWatchers.Utilities;
using WatchersReminder;

namespace CleanMyPCService.ReminderWatchers
{
	public class UninstallerAppsWatcher : IWatcher
	{
		const int MinimumApplicationsCount = 40;

		readonly Timer updateTimer;
		readonly object stoppingLockObj = new object();
		bool stopped = true;
		readonly RemindersSynchronizationResolver remindersSynchronizationResolver;
		/// <summary>
		/// This holds DateTime.MinValue until the first scan starts. Only the timer callback writes
		/// it.
		/// </summary>
		DateTime uninstallerAppsLastTimeScanned;

		public UninstallerAppsWatcher(RemindersSynchronizationResolver remindersSynchronizationResolver)
		{
			this.remindersSynchronizationResolver = remindersSynchronizationResolver;

			updateTimer = new Timer(UninstallerAppsWatcherTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
		}

		public void Start()
		{
			Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("D8CA24E0BC603C9696C3DEC679F2D0303B33E8FC8AA1D4940448BF7B400E3318");
			Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("B88C8FB4F108B66E2345A8B26A6E08185B1CF90F086C3926D2B475639162DE39");
			lock (stoppingLockObj)
			{
				stopped = false;
				RestartTimer();
			}
		}

		public void Stop()
		{
			Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("0928E1AF877EC917437D57DA8E06C2FFA4F31D44E163AFAA93ADF7032FC0BF28");
			lock (stoppingLockObj)
			{
				updateTimer.Change(Timeout.Infinite, Timeout.Infinite);
				stopped = true;
			}
		}

		void UninstallerAppsWatcherTimerCallback(object parameter)
		{
			try
			{
				Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("E24BA7F0EDEFF7B2A92BFB86BE2E207C3C785C0BD8457DB00DEEEB3A70FC3D71");

				lock (stoppingLockObj)
				{
					if (stopped)
					{
						Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("121DE364E455F4B03EC54C3EB9F587C16194CBC359C778BDEA854B58E4492D2F");
						return;
					}

					// These early returns still reach finally, where RestartTimer rearms the timer
					// unless the watcher is stopped.
					if (!remindersSynchronizationResolver.GetIsCanRaiseReminder())
					{
						Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("2ADD81DC255B2327F2625A2A9B9748923E9353F8EBF1B3FDBDC91F2EF875A54B");
						return;
					}

					UserSettings.Current.Invalidate();
					ReminderSettings.Current.Invalidate();

					if (!remindersSynchronizationResolver.ShouldRaiseUninstallerReminder(uninstallerAppsLastTimeScanned))
					{
						CleanMyPCService.Log("ED71C6CEE43E611EECBF3BBD7A917EE699C5148C2ABF08B87C4C597F0849521A");
						Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("EC4FD890EC3A01EE36FEB425FD609A886E250FFC060111B460415ADBECE00639");
						return;
					}
				}

				Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("BDB725E8B386B53ABA28612B51BB1A88BB4BF2DBFB8E761C63E3C5F3AE8BD8A2");

				CleanMyPCService.Log("DD718B7809C28EDF009CA49F055490D2F9D48FD3B39D296EF3D584CBC8F1DEAC");
				Task<ExplorerScanResult> scanningTask = new LightProgramsExplorer().GetAllInstalledPrograms();
				// The time is recorded when the scan starts, not when it ends, so a scan that
				// fails still counts for the next resolver check.
				uninstallerAppsLastTimeScanned = DateTime.Now;
				// With OnlyOnRanToCompletion, faulted or cancelled scans never reach
				// OnApplicationsScanned, so they cause no reminder and no settings change.
				scanningTask.ContinueWith(OnApplicationsScanned, TaskContinuationOptions.OnlyOnRanToCompletion);
			}
			catch (Exception ex)
			{
				Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogError("E24BA7F0EDEFF7B2A92BFB86BE2E207C3C785C0BD8457DB00DEEEB3A70FC3D71", ex);
			}
			finally
			{
				RestartTimer();
			}
		}

		void OnApplicationsScanned(Task<ExplorerScanResult> scanningTask)
		{
			int appsCount = scanningTask.Result.InstalledProgramModels.Count;
			double appsSize = scanningTask.Result.Size;

			Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>
				.Current.LogInfo(string.Format("6358AED3C0862A3E7AE0FC692A9539274D15CC4C19FD762622A3A9B5DD62EC4D", new object[]
					{"04446d15d586d09dfdc17d7e499a7f68", "e21c29b9647ab12a9d6788f452a3e1d1", appsCount, appsSize}));
			if (!remindersSynchronizationResolver.GetIsCanRaiseReminder())
			{
				Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("2ADD81DC255B2327F2625A2A9B9748923E9353F8EBF1B3FDBDC91F2EF875A54B");
				return;
			}

			// With 39 programs the method returns silently and polling continues. 40 or more go on
			// to the reminder.
			if (appsCount < MinimumApplicationsCount)
			{
				return;
			}

			CleanMyPCService.Log(
				string.Format("675FAC1BE46BAFF3098B6A41E217775C0F2B2248BACA1132BCB28A9A8880CD8C", appsCount)
				+ string.Format("E60F41D8B505B76C9793DBF309A7B01E6C2F5CBECFE2D3556007C5C2153313E8", appsSize));

			// The arguments are space-separated: type, program count, then the size in the
			// double's default text form.
			string reminderArguments = string.Format("{0} {1} {2}", WatchersReminder.Data.ReminderType.KUninstallerCount, appsCount, appsSize);
			CmpProcessCreation.StartReminderSystem(reminderArguments);

			ReminderSettings.Current.Invalidate();
			// The flag is persisted in ReminderSettings right after the reminder is launched.
			ReminderSettings.Current.UninstallerFirstUseReminderWasShown = true;
			ReminderSettings.Current.Save();
			// Setting stopped makes any tick already running, and any pending RestartTimer, leave
			// the timer disarmed. This makes the reminder one-shot for the life of this Start.
			lock (stoppingLockObj)
			{
				stopped = true;
				updateTimer.Change(Timeout.Infinite, Timeout.Infinite);
			}
		}

		void RestartTimer()
		{
			lock (stoppingLockObj)
			{
				if (!stopped)
				{
					updateTimer.Change(TimeSpan.FromMinutes(2), Timeout.InfiniteTimeSpan);
				}
			}
		}
	}
}
