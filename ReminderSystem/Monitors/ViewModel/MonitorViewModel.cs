namespace ReminderSystem.Monitors.ViewModel
{
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using Controls;
    using Alvario.Infrastructure;

    /// <summary>
    /// Base of the recycle bin and USB reminder view models. It holds what the Reminder view shows
    /// and the progress loop that ends a clean once the service has reported it finished.
    /// </summary>
    public abstract class MonitorViewModel : ViewModelBase
    {
        public enum TrashMonitorState
        {
            ScanResults,
            Cleaning,
            CleanResults
        }

        #region Fields

        private string infoText;

        private long size;

        private double realProgress;

        private TrashMonitorState monitorState;

        #endregion

        /// <summary>
        /// Both timers are created stopped; CleanClick arms them as one-shot timers.
        /// </summary>
        protected MonitorViewModel(bool isDebug)
        {
            this.IsDebug = isDebug;
            this.CleanProgressTimer = new Timer(this.CleanProgressTick, null, Timeout.Infinite, Timeout.Infinite);
            this.CleanTestProgressTimer = new Timer(state => this.DebugCleanFinished(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public bool IsDebug { get; private set; }

        public ICommand CleanCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public string InfoText
        {
            get { return this.infoText; }

            set
            {
                this.infoText = value;
                this.RaisePropertyChanged("InfoText");
            }
        }

        /// <summary>
        /// The size found by the scan, in bytes. A clean asks the service for this much.
        /// </summary>
        public long Size
        {
            get { return this.size; }

            set
            {
                this.size = value;
                this.RaisePropertyChanged("Size");
            }
        }

        /// <summary>
        /// The size the service reports as freed.
        /// </summary>
        public long CleanSize { get; set; }

        /// <summary>
        /// The clean progress the service reports, from 0 to 100.
        /// </summary>
        public double RealProgress
        {
            get { return this.realProgress; }

            set
            {
                this.realProgress = value;
                this.RaisePropertyChanged("RealProgress");
            }
        }

        public bool IsCleanFinished { get; set; }

        public TrashMonitorState MonitorState
        {
            get { return this.monitorState; }

            set
            {
                this.monitorState = value;
                this.RaisePropertyChanged("MonitorState");
            }
        }

        public Reminder Reminder { get; set; }

        protected Timer CleanProgressTimer { get; private set; }

        protected Timer CleanTestProgressTimer { get; private set; }

        /// <summary>
        /// A clean can start only once, from the scan results.
        /// </summary>
        public bool CanClean(object parameter)
        {
            return this.MonitorState == TrashMonitorState.ScanResults;
        }

        public void Close()
        {
            this.CleanProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);
            this.CleanTestProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);

            if (this.Reminder != null)
            {
                this.Reminder.Close();
            }
        }

        public abstract void CleanFinished();

        public abstract void DebugCleanFinished();

        public abstract void MonitorViewOnLoaded(object sender, RoutedEventArgs e);

        public abstract void MonitorViewOnClosed(object sender, RoutedEventArgs e);

        public abstract void UpdateTextInfoCleanProgress(long currentSize);

        public abstract void UpdateTextInfoCleanResults(long currentSize);

        public abstract void UpdateTextInfoScanResults(long currentSize);

        /// <summary>
        /// Runs every 500 ms while cleaning, until the service has reported the end. Then the
        /// cleaned size is reported and the view shows the results.
        /// </summary>
        private void CleanProgressTick(object state)
        {
            if (!this.IsCleanFinished)
            {
                this.CleanProgressTimer.Change(500, Timeout.Infinite);
                return;
            }

            this.RealProgress = 100;
            this.CleanFinished();
            this.MonitorState = TrashMonitorState.CleanResults;
            this.UpdateTextInfoCleanResults(this.CleanSize);
        }
    }
}
