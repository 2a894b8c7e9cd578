/*
 * View model for a reminder window that offers to clean a USB device, built on the same
 * MonitorViewModel states as the trash monitor. The constructor stores the device name and creates
 * a service connection bound to the device's PnpId. Loading the window registers this object with
 * that service. CleanClick checks activation, enters Cleaning, starts the timers and sends the
 * clean request. Finish data lands in CleanSize, and CleanFinished passes it to MonitorSizeHelper
 * without the not-all-cleaned warning. Skip sends SendAddToIgnoreList through the service and
 * closes the window.
 */
namespace ReminderSystem.Monitors.ViewModel
{
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using CleanMyPC.Common;
    using CleanMyPC.WCFServices.UsbMonitor;
    using Common.Converters;
    using Controls;
    using Helpers;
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

    public class UsbMonitorViewModel : MonitorViewModel, IUsbMonitorViewModel
    {
        #region Fields

        /// <summary>
        /// Bound to trashData.PnpId at construction; disposed on cancel and on window close.
        /// </summary>
        private readonly UsbMonitorAppServiceAsCallback assotiatedUsbMonitorAppService;

        private readonly MonitorSizeHelper cleanedSizeHelper;

        /// <summary>
        /// Backs Name, which the scan and result texts insert between tildes.
        /// </summary>
        private string name;

        #endregion

        public UsbMonitorViewModel(TrashData trashData, bool isDebug)
            : base(isDebug)
        {
            // Name must be set before UpdateTextInfoScanResults, because the scan-results text
            // formats it in; set later, the first text would show "~~".
            this.Name = trashData.Name;
            this.cleanedSizeHelper = new MonitorSizeHelper();
            this.assotiatedUsbMonitorAppService = new UsbMonitorAppServiceAsCallback(trashData.PnpId);

            // The method is sealed, so no subclass override runs from the constructor; it sets
            // Size and the scan text.
            this.UpdateTextInfoScanResults(trashData.Size);

            this.CleanCommand = new CommandModel(CleanClick, CanClean);
            this.SkipCommand = new CommandModel(this.SkipClick);
            this.CancelCommand = new CommandModel(CancelClick);
        }

        public string Name
        {
            get { return this.name; }

            set
            {
                this.name = value;
                this.RaisePropertyChanged("Name");
            }
        }

        public ICommand SkipCommand { get; set; }

        /// <summary>
        /// Passes false, so ReportFinished never shows the not-all-cleaned warning for USB runs,
        /// but it still saves or forwards the size.
        /// </summary>
        public override void CleanFinished()
        {
            this.cleanedSizeHelper.ReportCleanned(this.CleanSize);
            DispatcherUtilities.DispatcherHelper.BeginInvoke(
                DispatcherPriority.Send,
                () => this.cleanedSizeHelper.ReportFinished(false),
                true);
        }

        public override void DebugCleanFinished()
        {
            // The debug finish reports a fixed 500000 bytes and 100 items instead of the scanned
            // Size.
            this.UsbCleanFinished(500000, 100, false, false);
        }

        public override void MonitorViewOnLoaded(object sender, RoutedEventArgs e)
        {
            // Retrieve the instantiated Reminder so that its methods can be called
            var reminder = sender as Reminder;

            // Any sender that is not a Reminder leaves the view model unregistered with the
            // service.
            if (reminder == null)
            {
                return;
            }

            this.Reminder = reminder;
            if (this.assotiatedUsbMonitorAppService != null)
            {
                try
                {
                    // The link is set before registration, so the service holds this view model
                    // when SendRegisterWindow runs.
                    this.assotiatedUsbMonitorAppService.AssotiatedWindow = this;
                    this.assotiatedUsbMonitorAppService.SendRegisterWindow();
                }
                catch (Exception ex)
                {
                    LoggerBase<LoggersRs>.Current.LogError("MonitorViewOnLoaded", ex);
                }
            }
        }

        public override void MonitorViewOnClosed(object sender, RoutedEventArgs e)
        {
            // Dispose failures are only logged, so window closing goes on.
            try
            {
                if (this.assotiatedUsbMonitorAppService != null)
                {
                    this.assotiatedUsbMonitorAppService.Dispose();
                }
            }
            catch (Exception ex)
            {
                LoggerBase<LoggersRs>.Current.LogError("MonitorViewOnClosed", ex);
            }
        }

        /// <summary>
        /// Never changes InfoText; it only throws for a state outside the three known ones.
        /// </summary>
        public override void UpdateTextInfoCleanProgress(long currentSize)
        {
            switch (this.MonitorState)
            {
                case MonitorViewModel.TrashMonitorState.ScanResults:
                case MonitorViewModel.TrashMonitorState.Cleaning:
                case MonitorViewModel.TrashMonitorState.CleanResults:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void UpdateTextInfoCleanResults(long currentSize)
        {
            switch (this.MonitorState)
            {
                case MonitorViewModel.TrashMonitorState.Cleaning:
                case MonitorViewModel.TrashMonitorState.CleanResults:
                    // Both Cleaning and CleanResults show the final text; the name and the size
                    // text go in as the first and second format arguments, each between tildes.
                    this.InfoText =string.Format(TranslationManager.Instance.Translate("UsbDescriptionTemplateFinalyFoundInScanResults"), "~" + this.Name + "~", "~" + new BytesCountToStringConverter().Convert(currentSize, null, null, null) + "~");
                    break;
                case MonitorViewModel.TrashMonitorState.ScanResults:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public sealed override void UpdateTextInfoScanResults(long currentSize)
        {
            // Size is stored first in every state, so a later CleanClick sends the newest value.
            this.Size = currentSize;

            switch (this.MonitorState)
            {
                case MonitorViewModel.TrashMonitorState.ScanResults:
                    this.InfoText=string.Format(TranslationManager.Instance.Translate("UsbDescriptionTemplateFoundInScanResults"), "~" + this.Name + "~");
                    break;
                case MonitorViewModel.TrashMonitorState.Cleaning:
                    // In Cleaning this reaches UpdateTextInfoCleanProgress, which leaves the text
                    // as it is.
                    this.UpdateTextInfoCleanProgress(this.Size);
                    break;
                case MonitorViewModel.TrashMonitorState.CleanResults:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void UpdateUsbCleanProgress(double progress)
        {
            this.RealProgress = progress;
        }

        /// <summary>
        /// Stores the finish state and the size that CleanFinished reads.
        /// </summary>
        public void UsbCleanFinished(long cleanedSize, int numberOfCleanedItems, bool limitationDenied, bool securityDenied)
        {
            this.IsCleanFinished = true;
            this.CleanSize = cleanedSize;

            LoggerBase<LoggersRs>.Current.LogInfo("TrashMonitorViewModel.UsbCleanFinished");
        }

        private void CancelClick(object parameter)
        {
            LoggerBase<LoggersRs>.Current.LogInfo("CancelClick");
            if (this.assotiatedUsbMonitorAppService != null)
            {
                try
                {
                    this.assotiatedUsbMonitorAppService.Dispose();
                }
                catch (Exception ex)
                {
                    LoggerBase<LoggersRs>.Current.LogError("CancelClick AssotiatedMonitorAppService Dispose", ex);
                }
            }
            // The window closes even if disposing failed.
            this.Close();
        }

        private void CleanClick(object parameter)
        {
            // Without activation, the launcher shows activation with the "UsbCell" source, and the
            // method returns before any timer, state or analytics step.
            if (!ActivationApp.IsActivated)
            {
                CleanMyPcLauncher.ActionShowActivation("UsbCell");
                LoggerBase<LoggersRs>.Current.LogInfo("CleanClick ActionShowActivation isSuccessful: ");
                return;
            }
            LoggerBase<LoggersRs>.Current.LogInfo("CleanClick");
            this.CleanProgressTimer.Change(500, Timeout.Infinite);
            // Unlike the trash monitor, the state becomes Cleaning before the request is sent, so
            // it is already set if the request throws and the window closes.
            this.MonitorState = MonitorViewModel.TrashMonitorState.Cleaning;
            if (this.IsDebug)
            {
                this.CleanTestProgressTimer.Change(100, Timeout.Infinite);
            }
            else
            {
                try
                {
                    this.assotiatedUsbMonitorAppService.SendCleanTrash(this.Size);
                }
                catch (Exception ex)
                {
                    LoggerBase<LoggersRs>.Current.LogError("assotiatedUsbMonitorAppService.SendCleanTrash(this.Size);", ex);
                    // On a failed request the window closes, but the method still goes on to the
                    // analytics and ReportWantClean steps below.
                    this.Close();
                }
            }
            try
            {

                // Rounded to whole megabytes with ties to even: 1,572,864 bytes is 1.5 MB and
                // sends 2.
                var sizeInMegabytes = Convert.ToInt64(this.Size / (1024.0 * 1024.0));
                AnalyticsTracker.Current.SendEvent(ScreensAnalytics.CleanUsb, CategoryAnalytics.MaintenanceObj,
                    ActionAnalytics.OperationByUser, "Usb", sizeInMegabytes, StartAppType.None);
            }
            catch (Exception ex)
            {
                LoggerBase<LoggersRs>.Current.LogError("Catch: SendEvent to AnalyticsTracker ", ex);
            }


          // Starts the helper's run: zeroes its count and sets the target to the saved total plus
          // Size.
          this.cleanedSizeHelper.ReportWantClean(this.Size);
            this.UpdateTextInfoCleanProgress(this.Size);
        }

        private void SkipClick(object parameter)
        {
            LoggerBase<LoggersRs>.Current.LogInfo("SkipClick");
            if (this.assotiatedUsbMonitorAppService != null)
            {
                try
                {
                    // A failed ignore request is only logged; the window still closes below.
                    this.assotiatedUsbMonitorAppService.SendAddToIgnoreList();
                }
                catch (Exception ex)
                {
                    LoggerBase<LoggersRs>.Current.LogError("SkipClick AssotiatedUsbMonitorAppService SendAddToIgnoreList", ex);
                }
            }
            
            this.Close();
        }
    }
}
