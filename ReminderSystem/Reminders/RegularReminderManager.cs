/*
 * Decides from the first command-line argument which kind of reminder process this is, and shows
 * the matching notification popup. The Is...Reminder and Is...Monitor predicates only classify
 * args[0]. ShowNotifications does the work in order: it parses the args into a reminder type and
 * payload, drops browser reminders for browsers that are not installed, and applies the
 * single-instance and disabled checks. It then skips showing while a full-screen app runs or the
 * first-launch wait holds, and otherwise marshals the popup onto the UI dispatcher and reports an
 * analytics event. The args array given to the constructor is the only state and is never
 * modified.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Security;
using System.Windows.Threading;
using Common.Helpers;
using Common.Helpers.Browser;
using CleanMyPC.Common;
using CleanMyPC.Common.Helper;
using ReminderSystem.NotificationCenter;
using ReminderSystem.Reminders.ReminderDataObjects;
using ReminderSystem.Reminders.ReminderParamaters;
using Alvario.Common.GoogleAnalytics;
using Alvario.Common.Helper;
using Alvario.Common.Tools.FullScreen;
using Alvario.Infrastructure;
using Alvario.Infrastructure.Enums.Christmas;
using Alvario.Modules.Logging.Loggers;
using UninstallList = Common.Helpers.UninstallList;

namespace ReminderSystem.Reminders
{
    /// <summary>
    /// Each predicate reads only args[0], so later arguments matter only to
    /// ReminderTypeInfo.TryParseCommandLineArgs.
    /// </summary>
    internal sealed class RegularReminderManager
    {
        private readonly string[] args;

        public RegularReminderManager(string[] args)
        {
            this.args = args;
        }

        public bool IsChristmasReminder()
        {
            // Null args, an empty array or a null first element give false instead of throwing;
            // matching ignores case, so an upper-case spelling of the Santa value still matches.
            if (this.args != null && (this.args.Length != 0 && this.args[0] != null) && this.args[0].Equals(Constants.ArgsValue.SantaShowAdsReminder, StringComparison.OrdinalIgnoreCase)) {
                return true;
            }

            return false;
        }

        public bool IsRegularReminder()
        {
            if (this.args != null && (this.args.Length != 0 && this.args[0] != null)) {
                // The list is rebuilt on every call; order does not matter because the first
                // ordinal, case-insensitive match returns true.
                var argsValues = new List<string> { Common.Constants.ArgsValue.FailedRegistryLaunchFreeIssuesFound, Constants.ArgsValue.OutdatedDriversFound, Constants.ArgsValue.PartialScanReminder, Constants.ArgsValue.BrowserClosed, Constants.ArgsValue.BrowserClosed, Common.Constants.ArgsValue.PartialScanReminderV3, Common.Constants.ArgsValue.PartialScanMinReminderV3, Constants.ArgsValue.AutorunItemReminder, Constants.ArgsValue.UninstallerReminder, Constants.ArgsValue.UninstallerFirstUseReminder };
                foreach (var s in argsValues) {
                    if (this.args[0].Equals(s, StringComparison.OrdinalIgnoreCase)) {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool IsTrashMonitor()
        {
            // Same null-safe, case-insensitive test as the other predicates, against the trash
            // launcher value.
            if (this.args != null && (this.args.Length != 0 && this.args[0] != null) && this.args[0].Equals(Constants.ArgsValue.TrashLauncher, StringComparison.OrdinalIgnoreCase)) {
                return true;
            }

            return false;
        }

        public bool IsUsbMonitor()
        {
            // Same null-safe, case-insensitive test, against the USB cleaner value.
            if (this.args != null && (this.args.Length != 0 && this.args[0] != null) && this.args[0].Equals(Constants.ArgsValue.UsbCleanerReminder, StringComparison.OrdinalIgnoreCase)) {
                return true;
            }

            return false;
        }

        public void ShowNotifications()
        {
            ReminderType reminderType;
            object associatedObject;
            // If parsing fails nothing is shown, closed or recorded.
            if (ReminderTypeInfo.TryParseCommandLineArgs(this.args, out reminderType, out associatedObject)) {
                // Only the browser-closed argument checks its payload against installed browsers;
                // a payload that is not BrowserData counts as not installed.
                if (this.IsBrowserClosedArg()) {
                    if (!this.IsBrowserInstalled(associatedObject)) {
                        // browser doesn't installed
                        return;
                    }
                }

                // The info is built from the type alone; the parsed payload is attached afterwards
                // so later checks and SendEvent can read it.
                var newReminderInfo = ReminderInfo.Create(reminderType);
                newReminderInfo.AssociatedObject = associatedObject;
                // This first check runs on the calling thread, and for MustBeSingle reminders it
                // already closes popups of the same type, even if CanShowNotification then
                // refuses.
                if (!this.IsShowNotification(newReminderInfo)) {
                    return;
                }

                if (this.CanShowNotification()) {
                    // The shown time is stored before the UI delegate runs, so it is recorded even
                    // when the second check inside the delegate returns early.
                    ReminderTypeInfo.SetLastTimeShown(reminderType, DateTime.Now);
                    // Invoke blocks this thread until the delegate has run on the UI thread, so
                    // ShowNotifications returns only after the popup was handed over and the event
                    // sent.
                    App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        // Rechecks on the UI thread: single reminders close same-type popups again
                        // and the disabled and allowed flags are read again.
                        if (!this.IsShowNotification(newReminderInfo)) {
                            return;
                        }

                        NotificationsPopupManager<MainWindow>.Current.Notify(newReminderInfo.NotificationControl, newReminderInfo.ShowDuration);
                        this.SendEvent(newReminderInfo);
                    }));
                }
            }
        }

        private bool CanShowNotification()
        {
            try {
                var statisticLaunchHelper = new StatisticLaunchHelper();
                // Waiting applies only when all three hold: not activated, zero recorded launches,
                // and the Cmpscs process running; an activated app never waits on it.
                bool mustWaitForCmpscs = !ActivationApp.IsActivated && statisticLaunchHelper.GetAppLaunchTotal() == 0 && ProcessHelper.IsProcessRunning(Constants.WindowsProccess.Cmpscs);
                var isFullScreenApp = FullScreenDetector.GetIsFullScreen();
                // Refuses when either the wait condition or a full-screen app is detected.
                return !(mustWaitForCmpscs || isFullScreenApp);
            }
            catch (Exception ex) {
                LoggersRs.Current.LogError("Can't check CanShowNotification()", ex);
            }

            // Reached only after an exception, which is logged, so a failed check lets the
            // notification show.
            return true;
        }

        private void CloseNotifications(ReminderType reminderType)
        {
            // Any failure, including from GetShownReminder, is swallowed so closing old popups
            // never stops the new one.
            try {
                // Each shown popup of the type is closed through its own synchronous dispatcher
                // call; null entries are skipped.
                var shownReminderInfos = App.CurrentApp.GetShownReminder(reminderType);
                foreach (var reminder in shownReminderInfos) {
                    if (reminder != null) {
                        App.CurrentApp.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                        {
                            NotificationsPopupManager<MainWindow>.Current.Close(reminder.NotificationControl, false);
                        }));
                    }
                }
            }
            catch {
            }
        }

        private bool IsBrowserClosedArg()
        {
            // Unlike the public predicates this uses ==, an ordinal case-sensitive comparison, and
            // a null first element simply compares unequal.
            if (this.args != null && this.args.Length != 0) {
                var arg = this.args[0];
                if (arg == Constants.ArgsValue.BrowserClosed) {
                    return true;
                }
            }

            return false;
        }

        private bool IsBrowserInstalled(object associatedObject)
        {
            var browserData = associatedObject as BrowserData;
            if (browserData != null) {
                // Each known browser maps to the same-named uninstall-list entry looked up in the
                // SystemCore scope; any other KnownBrowsers value throws
                // ArgumentOutOfRangeException, which ShowNotifications does not catch.
                switch (browserData.KnownBrowser) {
                    case KnownBrowsers.InternetExplorer:
                        return UninstallList.SystemUninstallListHelper.IsBrowserInstalled(UninstallList.BrowserName.InternetExplorer, UninstallList.UninstallListScopeType.SystemCore);
                    case KnownBrowsers.Opera:
                        return UninstallList.SystemUninstallListHelper.IsBrowserInstalled(UninstallList.BrowserName.Opera, UninstallList.UninstallListScopeType.SystemCore);
                    case KnownBrowsers.Safari:
                        return UninstallList.SystemUninstallListHelper.IsBrowserInstalled(UninstallList.BrowserName.Safari, UninstallList.UninstallListScopeType.SystemCore);
                    case KnownBrowsers.ChromeCanary:
                        return UninstallList.SystemUninstallListHelper.IsBrowserInstalled(UninstallList.BrowserName.ChromeCanary, UninstallList.UninstallListScopeType.SystemCore);
                    case KnownBrowsers.Vivaldi:
                        return UninstallList.SystemUninstallListHelper.IsBrowserInstalled(UninstallList.BrowserName.Vivaldi, UninstallList.UninstallListScopeType.SystemCore);
                    case KnownBrowsers.Firefox:
                        return UninstallList.SystemUninstallListHelper.IsBrowserInstalled(UninstallList.BrowserName.Firefox, UninstallList.UninstallListScopeType.SystemCore);
                    case KnownBrowsers.Chrome:
                        return UninstallList.SystemUninstallListHelper.IsBrowserInstalled(UninstallList.BrowserName.Chrome, UninstallList.UninstallListScopeType.SystemCore);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // A missing payload or one of another type is treated as not installed, so the
            // reminder is dropped.
            return false;
        }

        private bool IsShowNotification(ReminderInfo newReminderInfo)
        {
            // Single reminders close already-shown popups of their type before the new one
            // appears; trash and USB reminders pass through here but keep existing popups.
            if (newReminderInfo.MustBeSingle) {
                switch (newReminderInfo.CurrentType) {
                    case ReminderType.TrashFreeDiskSpace:
                    case ReminderType.UsbCleaner:
                        break;
                    case ReminderType.UninstallerFirstUse:
                    case ReminderType.NewAutorunItem:
                    case ReminderType.FailedRegistryLaunch:
                    case ReminderType.FreeIssuesFound:
                    case ReminderType.InstalledProgramsNotUsed:
                    case ReminderType.OutdatedDrivers:
                    case ReminderType.RegularCleanup:
                    case ReminderType.GetChristmasGift:
                    case ReminderType.None:
                    case ReminderType.InvalidBrowserExtension:
                        this.CloseNotifications(newReminderInfo.CurrentType);
                        break;
                    // A MustBeSingle reminder of any type not listed above throws, and the
                    // exception leaves ShowNotifications.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Closing happens before this test, so a disabled or disallowed reminder still removes
            // earlier popups of its type.
            if (newReminderInfo.IsDisabledByUser || !newReminderInfo.ShowingAllowed) {
                return false;
            }

            return true;
        }

        private void SendEvent(ReminderInfo reminderInfo)
        {
            // Sends at most one analytics event per shown popup; for payload-based types nothing
            // is sent when AssociatedObject has a different type.
            switch (reminderInfo.CurrentType) {
                case ReminderType.None:
                    // Not send events
                    break;

                case ReminderType.FreeIssuesFound:
                    AnalyticsTracker.Current.SendEvent(ScreensAnalytics.NotificationCenter, CategoryAnalytics.NotificationCenter, ActionAnalytics.ShownNotificationCenterType_1);
                    break;

                case ReminderType.InstalledProgramsNotUsed:
                    var uninstallData = reminderInfo.AssociatedObject as UninstallData;
                    if (uninstallData != null) {
                        AnalyticsTracker.Current.SendEvent(ScreensAnalytics.NotificationCenter, CategoryAnalytics.NotificationCenter, ActionAnalytics.ShownNotificationCenterType_8, uninstallData.AppToUninstallName);
                    }

                    break;

                case ReminderType.NewAutorunItem:
                    var autorunItemData = reminderInfo.AssociatedObject as AutorunItemData;
                    if (autorunItemData != null) {
                        AnalyticsTracker.Current.SendEvent(ScreensAnalytics.NotificationCenter, CategoryAnalytics.NotificationCenter, ActionAnalytics.ShownNotificationCenterType_9, autorunItemData.ApplicationName);
                    }

                    break;

                case ReminderType.InvalidBrowserExtension:
                    var browserData = reminderInfo.AssociatedObject as BrowserData;
                    if (browserData != null) {
                        AnalyticsTracker.Current.SendEvent(ScreensAnalytics.NotificationCenter, CategoryAnalytics.NotificationCenter, ActionAnalytics.ShownNotificationCenterType_7, browserData.DisplayName);
                    }

                    break;

                case ReminderType.FailedRegistryLaunch:
                    var registryData = reminderInfo.AssociatedObject as RegistryData;
                    if (registryData != null) {
                        // ErrorsCount is converted to long to serve as the event value, with the
                        // activation label as the event label.
                        var value = Convert.ToInt64(registryData.ErrorsCount);
                        AnalyticsTracker.Current.SendEvent(ScreensAnalytics.NotificationCenter, CategoryAnalytics.NotificationCenter, ActionAnalytics.ShownNotificationCenterType_5, "Is activated: " + ActivationApp.GetIsActivatedLabel(), value);
                    }

                    break;

                case ReminderType.RegularCleanup:
                    var regularCleanupData = reminderInfo.AssociatedObject as RegularCleanupData;
                    if (regularCleanupData != null) {
                        // The label joins the cleanup kind with the activation label, for example
                        // "Is first Cleanup, is act:" followed by that label.
                        AnalyticsTracker.Current.SendEvent(ScreensAnalytics.NotificationCenter, CategoryAnalytics.NotificationCenter, ActionAnalytics.ShownNotificationCenterType_4, this.GetIsRegularOrFirstCleanupLabel(regularCleanupData.IsFirstCleanup) + ", is act:" + ActivationApp.GetIsActivatedLabel());
                    }

                    break;

                case ReminderType.GetChristmasGift:
                    var christmasItemData = reminderInfo.AssociatedObject as ChristmasItemData;
                    if (christmasItemData != null) {
                        // Christmas kinds other than the two listed throw here, after the popup
                        // has already been handed to the popup manager.
                        switch (christmasItemData.ChristmasNotificationsType) {
                            case ChristmasNotificationsType.FirstNotification:
                                AnalyticsTracker.Current.SendEvent(ScreensAnalytics.NotificationCenter, CategoryAnalytics.NotificationCenter, ActionAnalytics.ShownDailyChristmasNotification, "СКИДКА НА CLEANMYPC");
                                break;
                            case ChristmasNotificationsType.GetGift:
                                AnalyticsTracker.Current.SendEvent(ScreensAnalytics.NotificationCenter, CategoryAnalytics.NotificationCenter, ActionAnalytics.ShownDailyChristmasNotification, "ВАШ ЗАСЛУЖЕННЫЙ ПОДАРОК");
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    break;

                case ReminderType.UsbCleaner:
                    var usbModel = reminderInfo.AssociatedObject as TrashData;
                    if (usbModel != null) {
                        // Size is divided into megabytes and Convert.ToInt64 rounds to the nearest
                        // whole number with ties to even: 5242880 bytes gives 5, and 2.5 MB gives
                        // 2.
                        var usbSizeValue = Convert.ToInt64(usbModel.Size / 1048576.0);
                        AnalyticsTracker.Current.SendEvent(ScreensAnalytics.NotificationUsbCleaner, CategoryAnalytics.Notification, ActionAnalytics.ShownNotificationTime, "USB up to (Mb)", usbSizeValue);
                    }

                    break;

                case ReminderType.TrashFreeDiskSpace:
                    var trashModel = reminderInfo.AssociatedObject as TrashData;
                    if (trashModel != null) {
                        var sizeValue = Convert.ToInt64(trashModel.Size / 1048576.0);
                        // Same megabyte rounding as the USB case, reported under the time screen
                        // with its own label.
                        AnalyticsTracker.Current.SendEvent(ScreensAnalytics.NotificationTime, CategoryAnalytics.Notification, ActionAnalytics.ShownNotificationTime, "Up to (Mb)", sizeValue);
                    }

                    break;

                case ReminderType.UninstallerFirstUse:
                    // Only a type test; none of the payload's fields are read.
                    if (reminderInfo.AssociatedObject is UninstallerFirstUseData) {
                        AnalyticsTracker.Current.SendEvent(ScreensAnalytics.NotificationCenter, CategoryAnalytics.NotificationCenter, ActionAnalytics.ShownNotificationCenterType_3, "First use, is act:" + ActivationApp.GetIsActivatedLabel());
                    }

                    break;

                case ReminderType.OutdatedDrivers:
                    AnalyticsTracker.Current.SendEvent(ScreensAnalytics.NotificationCenter, CategoryAnalytics.NotificationCenter, ActionAnalytics.ShownNotificationCenterType_6);
                    break;

                // Types without a case of their own send no event.
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns the payload's first-cleanup flag into the label text used by the regular-cleanup
        /// event.
        /// </summary>
        private string GetIsRegularOrFirstCleanupLabel(bool isFirstCleanup)
        {
            if (isFirstCleanup) {
                return "Is first Cleanup";
            }

            return "Is regular";
        }
    }
}
