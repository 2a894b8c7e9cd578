/*
 * View model for a reminder window that offers to clean found trash over a callback service
 * connection. Construction shows the scanned size, and loading the window registers this object
 * with the service. The clean command checks activation, starts the progress timers, asks the
 * service (or, in debug, the test timer) to clean, and switches the state to Cleaning. The
 * interface methods take in progress, size and finish data. CleanFinished hands the cleaned size
 * to MonitorSizeHelper, which warns when less was removed than requested. The skip command opens a
 * menu whose items send a custom command to the Schedule service and close the window.
 */
namespace ReminderSystem.Monitors.ViewModel
{
    using System;
    using System.ServiceProcess;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;
    using CleanMyPC.Common;
    using CleanMyPC.WCFServices.TrashMonitor;
    using Common.Converters;
    using Controls;
    using Reminders;
    using Reminders.ReminderDataObjects;
    using Alvario.Common;
    using DispatcherUtilities = Alvario.Common.DispatcherUtilities;
    using Alvario.Common.GoogleAnalytics;
    using Alvario.Common.Helper;
    using Alvario.Infrastructure;
    using Alvario.Infrastructure.Base;
    using Alvario.Infrastructure.Monitors.Interfaces;
    using Alvario.Modules.Language.Managers;
    using Alvario.Modules.Logging.Loggers;

    using ReminderSystem.Monitors.Helpers;

    public class TrashMonitorViewModel : MonitorViewModel, ITrashMonitorViewModel
    {
        #region Fields

        /// <summary>
        /// Created once in the constructor; both cancel and window close dispose it.
        /// </summary>
        private readonly TrashMonitorAppServiceAsCallback assotiatedTrashMonitorAppService;

        private readonly MonitorSizeHelper cleanedSizeHelper;

        /// <summary>
        /// Backs TrashSkipContextMenuOpen. TrashSkipClick builds the menu only while this is true,
        /// and closing the menu sets it back to false.
        /// </summary>
        private bool trashSkipContextMenuOpen;

        #endregion

        public ICommand SkipCommand { get; set; }

        public bool TrashSkipContextMenuOpen
        {
            get { return this.trashSkipContextMenuOpen; }

            set
            {
                this.trashSkipContextMenuOpen = value;

                this.RaisePropertyChanged("TrashSkipContextMenuOpen");
            }
        }

        public TrashMonitorViewModel(TrashData trashData, bool isDebug)
                    : base(isDebug)
        {
            this.cleanedSizeHelper = new MonitorSizeHelper();
            this.assotiatedTrashMonitorAppService = new TrashMonitorAppServiceAsCallback();

            // UpdateTextInfoScanResults is sealed, so this constructor call cannot run a subclass
            // override; it stores trashData.Size in Size and sets InfoText for the current state.
            this.UpdateTextInfoScanResults(trashData.Size);

            this.CleanCommand = new CommandModel(CleanClick, CanClean);
            this.CancelCommand = new CommandModel(CancelClick);
            this.SkipCommand = new CommandModel(this.TrashSkipClick);
        }

        #region Override methods

        /// <summary>
        /// Adds CleanSize, which TrashCleanFinished sets, to the helper. It then queues
        /// ReportFinished through the dispatcher helper at Send priority; true allows the
        /// not-all-cleaned warning.
        /// </summary>
        public override void CleanFinished()
        {
            this.cleanedSizeHelper.ReportCleanned(this.CleanSize);

            DispatcherUtilities.DispatcherHelper.BeginInvoke(
                DispatcherPriority.Send,
                () => this.cleanedSizeHelper.ReportFinished(true),
                true);
        }

        public override void DebugCleanFinished()
        {
            // The debug path reports the whole scanned Size as cleaned, with neither denial flag
            // set.
            this.TrashCleanFinished(Size, false, false);
        }

        public override void MonitorViewOnClosed(object sender, RoutedEventArgs e)
        {
            // Disposal errors are logged and swallowed, so window closing is not interrupted from
            // here.
            try
            {
                if (this.assotiatedTrashMonitorAppService != null)
                {
                    this.assotiatedTrashMonitorAppService.Dispose();
                }
            }
            catch (Exception ex)
            {
                LoggerBase<LoggersRs>.Current.LogError("MonitorViewOnClosed", ex);
            }
        }

        public override void MonitorViewOnLoaded(object sender, RoutedEventArgs e)
        {
            // Retrieve the instantiated Reminder so that its methods can be called
            var reminder = sender as Reminder;

            // Only a Reminder sender is accepted; any other sender leaves Reminder unset and the
            // service unregistered.
            if (reminder == null)
            {
                return;
            }

            this.Reminder = reminder;
            if (this.assotiatedTrashMonitorAppService != null)
            {
                try
                {
                    // The link to this view model is set before SendRegisterWindow, so the service
                    // already holds it when registration is sent.
                    this.assotiatedTrashMonitorAppService.AssotiatedWindow = this;
                    this.assotiatedTrashMonitorAppService.SendRegisterWindow();
                }
                catch (Exception ex)
                {
                    LoggerBase<LoggersRs>.Current.LogError("MonitorViewOnLoaded", ex);
                }
            }
        }

        #endregion

        #region Interface methods  

        /// <summary>
        /// Marks the run finished and stores the reported size in CleanSize, which CleanFinished
        /// reads.
        /// </summary>
        public void TrashCleanFinished(long cleanedSize, bool limitationDenied, bool securityDenied)
        {
            this.IsCleanFinished = true;
            this.CleanSize = cleanedSize;

            LoggerBase<LoggersRs>.Current.LogInfo("TrashMonitorViewModel.TrashCleanFinished");
        }

        public override void UpdateTextInfoCleanProgress(long currentSize)
        {
            switch (this.MonitorState)
            {
                case MonitorViewModel.TrashMonitorState.Cleaning:
                    // During cleaning the text shows only the size text between tildes, matching
                    // the other texts here.
                    this.InfoText = "~" + new BytesCountToStringConverter().Convert(currentSize, null, null, null) + "~";
                    break;
                case MonitorViewModel.TrashMonitorState.ScanResults:
                case MonitorViewModel.TrashMonitorState.CleanResults:
                    break;
                default:
                    // Any state outside the three known ones throws, here and in the two methods
                    // below.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void UpdateTextInfoCleanResults(long currentSize)
        {
            switch (this.MonitorState)
            {
                case MonitorViewModel.TrashMonitorState.CleanResults:
                    // Only the CleanResults state changes InfoText; the size text fills the
                    // translated final template.
                    this.InfoText = string.Format(TranslationManager.Instance.Translate("TrashDescriptionTemplateFinalyFoundInScanResults"), "~" + new BytesCountToStringConverter().Convert(currentSize, null, null, null) + "~");
                    break;
                case MonitorViewModel.TrashMonitorState.ScanResults:
                case MonitorViewModel.TrashMonitorState.Cleaning:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public sealed override void UpdateTextInfoScanResults(long currentSize)
        {
            // Size is stored in every state, even CleanResults where the text stays as it is, so a
            // later clean request sends the newest size.
            this.Size = currentSize;

            switch (this.MonitorState)
            {
                case MonitorViewModel.TrashMonitorState.ScanResults:
                    this.InfoText =string.Format(
                        TranslationManager.Instance.Translate("TrashDescriptionTemplateFoundInScanResults"),
                        "~" + new BytesCountToStringConverter().Convert(currentSize, null, null, null) + "~");
                    break;
                case MonitorViewModel.TrashMonitorState.Cleaning:
                    // While cleaning, a new size updates the progress text instead of the scan
                    // text.
                    this.UpdateTextInfoCleanProgress(this.Size);
                    break;
                case MonitorViewModel.TrashMonitorState.CleanResults:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void UpdateTrashCleanProgress(double progress)
        {
            this.RealProgress = progress;
        }

        public void UpdateTrashSize(long currentSize)
        {
            // Size updates take the same path as the constructor, so the text follows the current
            // state.
            this.UpdateTextInfoScanResults(currentSize);
        }
        #endregion

        #region Commands handlers

        private void CancelClick(object parameter)
        {
            LoggerBase<LoggersRs>.Current.LogInfo("CancelClick");

            if (this.assotiatedTrashMonitorAppService != null)
            {
                try
                {
                    this.assotiatedTrashMonitorAppService.Dispose();
                }
                catch (Exception ex)
                {
                    LoggerBase<LoggersRs>.Current.LogError("CancelClick assotiatedTrashMonitorAppService", ex);
                }
            }
            // The window closes even when disposing the service failed.
            this.Close();
        }

        private void CleanClick(object parameter)
        {
            // Without activation, the launcher is asked to show activation with the "TrashCell"
            // source, and nothing is cleaned or tracked.
            if (!ActivationApp.IsActivated)
            {
                CleanMyPcLauncher.ActionShowActivation("TrashCell");
                LoggerBase<LoggersRs>.Current.LogInfo("CleanClick ActionShowActivation isSuccessful: ");
                return;
            }

            LoggerBase<LoggersRs>.Current.LogInfo("CleanClick");
            // One-shot timers: progress fires once after 500 ms, and in debug the test timer fires
            // after 100 ms; Timeout.Infinite turns off repeating.
            this.CleanProgressTimer.Change(500, Timeout.Infinite);

            if (this.IsDebug)
            {
                this.CleanTestProgressTimer.Change(100, Timeout.Infinite);
            }
            else
            {
                try
                {
                    // A failed request is only logged; the state still moves to Cleaning below.
                    this.assotiatedTrashMonitorAppService.SendCleanTrash(this.Size);
                }
                catch (Exception ex)
                {
                    LoggerBase<LoggersRs>.Current.LogError("assotiatedTest.TrashDescription=(this.MonitorState);", ex);
                }
            }
            try
            {

                // Bytes become megabytes, which Convert.ToInt64 rounds to the nearest whole number
                // with ties to even: 5,767,168 bytes is 5.5 MB and sends 6, while 2.5 MB sends 2.
                var sizeInMegabytes = Convert.ToInt64(this.Size / (1024.0 * 1024.0));
                AnalyticsTracker.Current.SendEvent(ScreensAnalytics.CleanTrash, CategoryAnalytics.MaintenanceObj,
                    ActionAnalytics.OperationByUser, "Trash", sizeInMegabytes, StartAppType.None);
            }
            catch (Exception ex)
            {
                LoggerBase<LoggersRs>.Current.LogError("Catch: SendEvent to AnalyticsTracker ", ex);
            }

            // The state changes after the request is sent. ReportWantClean then fixes the target
            // that the finished run is compared with, and the progress text shows the full size.
            this.MonitorState = TrashMonitorState.Cleaning;
            this.cleanedSizeHelper.ReportWantClean(this.Size);
            this.UpdateTextInfoCleanProgress(this.Size);
        }

        private void CtxClosed(object sender, RoutedEventArgs e)
        {
            TrashSkipContextMenuOpen = false;
        }

        private void MiClick(object sender, RoutedEventArgs e)
        {
            LoggerBase<LoggersRs>.Current.LogInfo("take it after 4 hours or next time zone change");
            try
            {
                // If this service call fails in any way, the failure is only logged, so the window
                // still closes.
                using (var control = new ServiceController("Schedule"))
                {
                    // Each menu item's Tag (0 to 3) is added to 130, so the Schedule service
                    // receives a custom command from 130 to 133; for example, "in a week" with Tag
                    // 3 sends 133.
                    control.ExecuteCommand(130 + Convert.ToInt32(((MenuItem)sender).Tag));
                }
            }
            catch (Exception ex)
            {
                LoggerBase<LoggersRs>.Current.LogError("MiClick ServiceController.ExecuteCommand", ex);
            }

            this.Close();
        }

        private void TrashSkipClick(object skipButton)
        {
            // The menu is built fresh on every click, but only while TrashSkipContextMenuOpen is
            // already true; otherwise the click does nothing.
            if (this.TrashSkipContextMenuOpen)
            {
                var cm = new ContextMenu();
                // Closing the menu resets the flag through CtxClosed.
                cm.Closed += this.CtxClosed;
                MenuItem mi = new MenuItem { Header = TranslationManager.Instance.Translate("Take it now"), Tag = 1 };
                mi.Click += this.MiClick;
                cm.Items.Add(mi);

                mi = new MenuItem { Header = TranslationManager.Instance.Translate("in 2 days"), Tag = 2 };
                mi.Click += this.MiClick;
                cm.Items.Add(mi);

                mi = new MenuItem { Header = TranslationManager.Instance.Translate("in a week"), Tag = 3 };
                mi.Click += this.MiClick;
                cm.Items.Add(mi);

                mi = new MenuItem { Header = TranslationManager.Instance.Translate("just skip"), Tag = 0 };
                mi.Click += this.MiClick;
                cm.Items.Add(mi);

                cm.PlacementTarget = skipButton as UIElement;
                cm.Placement = PlacementMode.Bottom;
                cm.IsOpen = true;
            }
        }

        #endregion
    }
}
