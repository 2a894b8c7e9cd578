/*
 * Decides on a timer whether to run a background registry scan, and when the scan reports enough
 * errors it launches a reminder with the count. Every two minutes the callback checks the stopped
 * flag and the RemindersSynchronizationResolver. When all of them allow it, the callback records
 * the scan time in ReminderSettings and starts RegistryScannerSpecialMasterClass asynchronously.
 * Each cycle rearms the timer in only one place: the callback when no scan was started, the
 * scan-completed handler otherwise. So a new tick cannot start while a scan it launched is still
 * running. Stop disarms the timer and halts any running scan under the same lock that guards the
 * flag.
 */
using System;
using System.Threading;
using CleanMyPC;
using RegistryCleaner;
using Alvario.Common;
using Alvario.Common.Helper;
using Alvario.Infrastructure.Interfaces;
using Alvario.Modules.Logging.Loggers;
using CleanMyPC.Common;
using CleanMyPCService.Helpers;
using CleanMyPCService.ReminderWatchers.Controller;
using CleanMyPCService.ReminderWatchers.Utilities;
using WatchersReminder;

namespace CleanMyPCService.ReminderWatchers
{
	public class RegistryErrorsWatcher : IWatcher
	{
		readonly RegistryScannerSpecialMasterClass registryScanner;
		readonly object stoppingLockObj = new object();
		bool stopped = true;
		readonly RemindersSynchronizationResolver remindersSynchronizationResolver;
		readonly Timer updateTimer = null;
		/// <summary>
		/// The threshold is strict: 100 errors raise nothing, 101 raise a reminder.
		/// </summary>
		const int ErrorsMinimumToShowNotification = 100;

		public RegistryErrorsWatcher(RemindersSynchronizationResolver remindersSynchronizationResolver)
		{
			this.remindersSynchronizationResolver = remindersSynchronizationResolver;

			updateTimer = new Timer(RegistryWatcherTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
			registryScanner = new RegistryScannerSpecialMasterClass();
			registryScanner.ScaningCompited += OnRegistryScanCompleted;
		}

		public void Start()
		{
			CleanMyPCService.Log("1FC4C7F58ED3AFE025C2AB4A26EAEEC6E9E1DC25131693D80358BD082D218F76");
			Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("98707F51AD5B32AFCD991B589381EA8633B925D57D88918C5C86E614726166D2");
			lock (stoppingLockObj)
			{
				stopped = false;
				// RestartTimer takes this same lock again, and C# locks are reentrant, so the
				// nested call goes through. The first tick comes two minutes after Start.
				RestartTimer();
			}
		}

		public void Stop()
		{
			Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("36B3355427CE4100E24147F6852913D1F123CA950751EA15E54772C1C7A89DFE");
			lock (stoppingLockObj)
			{
				stopped = true;
				updateTimer.Change(Timeout.Infinite, Timeout.Infinite);
				registryScanner.StopScaning();
			}
		}

		/// <summary>
		/// Runs when a scan ends and rearms the timer in finally unless stopped, because the timer
		/// callback skipped rearming once it started the scan.
		/// </summary>
		void OnRegistryScanCompleted(int errorsFound)
		{
		    try
		    {
                CleanMyPCService.Log(string.Format("BE60CD04B00237B8BBAEBEAD7CE6B34BD7E8E30766730567308FE5A9D2253977", errorsFound));
		        Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>
		            .Current.LogInfo("C8E8231391B181F21A43067BDBA225F291360560DF76D08E7D003C1DFB853CF1" +
		                             string.Format("BE60CD04B00237B8BBAEBEAD7CE6B34BD7E8E30766730567308FE5A9D2253977", errorsFound));

		        // This is checked again at completion because conditions may have changed while
		        // the scan ran. The early return still reaches finally, so the timer is rearmed.
		        if (!remindersSynchronizationResolver.GetIsCanRaiseReminder())
		        {
		            Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>
		                .Current.LogInfo("2ADD81DC255B2327F2625A2A9B9748923E9353F8EBF1B3FDBDC91F2EF875A54B");
		            return;
		        }

		        if (errorsFound > ErrorsMinimumToShowNotification)
		        {
		            // The arguments are the reminder type, a space, and the count with the current
		            // culture's group separators. For example, 12345 becomes "12,345" under an
		            // English culture.
		            string reminderArguments = WatchersReminder.Data.ReminderType.KRegistryCount + " " +
		                                       string.Format("{0:N0}", errorsFound);
		            CmpProcessCreation.StartReminderSystem(reminderArguments);
		        }
		    }
		    catch (Exception ex)
		    {
		        Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>
		            .Current.LogError("F8E830A5849253F6D81BD8AD283DFE4B762FFF544F52D00ADAA825CB2B03B0C2", ex);                
		    }
		    finally
		    {
                RestartTimer();
		    }
		}

		void RegistryWatcherTimerCallback(object state)
		{
			ReminderSettings.Current.Invalidate();
			Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("E5921FE9F44A1E29D3272E1998864C52FC46A089FFBFE955E9ABF4F728B0F70F");

			// timeToScan becomes true only when every gate inside the lock passes. Any early
			// return or exception leaves it false, so finally just rearms the timer.
			bool timeToScan = false;
			bool restartTimer = true;

			try
			{
				// The gates are checked under the stopping lock, so Stop cannot slip in between
				// the stopped check and the decision to scan.
				lock (stoppingLockObj)
				{
					if(stopped)
					{
						Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("2546F5ED15270969FE122E68F70F7CFD52B8C00F4AB3B6690E78BE763C16180F");
						return;
					}

					if (!remindersSynchronizationResolver.GetIsCanRaiseReminder())
					{
						Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("E95D61B11D39275C9D1A3208A27F776A42CD3B11BDAEE26FB332AEA9F1A8FAC6");
						return;
					}

					if (!remindersSynchronizationResolver.ShouldRaiseRegistryErrorsReminder())
					{
						Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("B47FDC4D1363BB1998157DF86B8D2B1C7B663E04324A4E5021F3DC8157AC6E34");
						return;
					}

					timeToScan = true;
				}
			}
			catch (Exception ex)
			{
				Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogError("295E6926516F54ED33D27598F1B1B303182C3C08B6D204F49B24BEC097FB2951", ex);
			}
			finally
			{
				if (timeToScan)
				{
					try
					{
                        CleanMyPCService.Log("839A12DED562ECAA762236B85E772E7F4ED332C9A9EBC6FE29D9465F9E095FF3");
					    ReminderSettings.Current.Invalidate();
                        // The last-scanned date is saved before the scan begins, so a scan that
                        // later fails or is stopped still has its start time recorded.
                        ReminderSettings.Current.BackgroundRegistryLastScannedDate = DateTime.Now;
                        ReminderSettings.Current.Save();

					    Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogInfo("BE1F4A50B99916FD483F33C410973E1AC0F29BDAD478BA2BCF0888861B08EC09");
						registryScanner.BeginScaningAll();

						// Scanner is started and on completition will restart the timer
						restartTimer = false;
					}
					catch (Exception ex)
					{
						Alvario.Modules.Logging.Loggers.LoggerBase<Alvario.Modules.Logging.Loggers.LoggersWs>.Current.LogError("BE80E136B1DAA3B5221668B348D7DBE3E22365F29D54F7055BEBCC159439F49B", ex);
					}
				}

				// If starting the scan throws, restartTimer stays true and the next attempt comes
				// two minutes later.
				if (restartTimer)
				{
					RestartTimer();
				}
			}
		}

		void RestartTimer()
		{
			// One-shot: no period, so each tick or scan completion must rearm explicitly; never
			// after Stop.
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
