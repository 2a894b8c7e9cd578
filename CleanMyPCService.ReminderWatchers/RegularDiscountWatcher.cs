/*
 * Checks every five minutes whether the regular-discount reminder should appear, and launches it
 * at most once, as recorded in UserSettings. The first check runs as soon as Start arms the timer
 * with zero delay, and each callback rearms itself in finally unless the watcher is stopped. Four
 * things gate the reminder: the shown flag in UserSettings, RegularDiscountAvailabilityRuleSet,
 * the current promo being DiscountAfterFullScan, and WatcherUtilities.GetIsCanRaiseReminder.
 */
using System;
using System.Threading;
using CleanMyPC.Common;
using CleanMyPC.Promo;
using CleanMyPC.Promo.Models;
using CleanMyPC.Promo.Models.AvailabilityRules;
using CleanMyPC.Promo.ViewModels;
using CleanMyPCService.Helpers;
using CleanMyPCService.ReminderWatchers.Utilities;
using Alvario.Common.ApplicationConstants;
using Alvario.Infrastructure.Interfaces;
using Alvario.Modules.Logging.Loggers;

namespace CleanMyPCService.ReminderWatchers
{
	public class RegularDiscountWatcher : IWatcher
	{
		readonly Timer updateTimer = null;
		readonly object stoppingLockObj = new object();
		bool stopped = true;

		public RegularDiscountWatcher()
		{
			updateTimer = new Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
		}

		public void Start()
		{
			lock (stoppingLockObj)
			{
				stopped = false;
				updateTimer.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
			}
		}

		public void Stop()
		{
			lock (stoppingLockObj)
			{
				updateTimer.Change(Timeout.Infinite, Timeout.Infinite);
				stopped = true;
			}
		}

		void TimerCallback(object state)
		{
			lock (stoppingLockObj)
			{
				if (stopped)
				{
					return;
				}
			}

			try
			{
				UserSettings.Current.Invalidate();
				if (!GetIsRegularDiscountReminderShouldBeShown())
				{
					return ;
				}

				// The flag is saved before the launch, so if launching throws, the reminder is not
				// retried on a later tick.
				SaveRegularDiscountReminderShown();
				ShowRegularDiscountReminder();
			}
			catch (Exception ex)
			{
				LoggerBase<LoggersWs>.Current.LogError("CE4401CC6CB8C2AAFF294FB89B1284006D410CF8D795224D946C40F534DF7160", ex);
			}
			finally
			{
				// This also runs after the early return, so polling goes on every five minutes
				// even after the reminder was shown, with each later pass stopping at the saved
				// flag.
				RestartTimer();
			}
		}

		bool GetIsRegularDiscountReminderShouldBeShown()
		{
			// The cheap tests come first: the saved flag and the rule set are checked before
			// PromoSet builds promo data.
			if (UserSettings.Current.RegularDiscountNotificationShown)
			{
				return false;
			}

			RegularDiscountAvailabilityRuleSet regularDiscountAvailabilityRuleSet = new RegularDiscountAvailabilityRuleSet();
			if (!regularDiscountAvailabilityRuleSet.IsAvailable)
			{
				return false;
			}
			
			PromoSet set = new PromoSet(UnityContainerHelper.Container, UserSettings.Current);
			set.InitializePromoData();
			PromoViewModel discountPromo = set.GetCurrentPromo();

			// With no current promo, or any promo other than DiscountAfterFullScan, the answer is
			// false without consulting WatcherUtilities.
			if (discountPromo != null)
			{
				if(discountPromo.PromoModel.Id.Equals(PromoConstants.DiscountAfterFullScan))
				{
					return WatcherUtilities.GetIsCanRaiseReminder();
				}
			}

			return false;
		}

		void SaveRegularDiscountReminderShown()
		{
			UserSettings.Current.RegularDiscountNotificationShown = true;
			UserSettings.Current.Save(true);
		}

		void ShowRegularDiscountReminder()
		{
			CmpProcessCreation.StartReminderSystem(WatchersReminder.Data.ReminderType.KRegularDiscount);
		}

		void RestartTimer()
		{
			lock (stoppingLockObj)
			{
				if (!stopped)
				{
					updateTimer.Change(TimeSpan.FromMinutes(5), Timeout.InfiniteTimeSpan);
				}
			}	
		}
	}
}
