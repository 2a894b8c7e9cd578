/*
 * Trace listener that exposes a bindable collection of log entries and notifies when that
 * collection is replaced.
 */
using System.Diagnostics;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace ElbeTor.VelvoDor.Logging
{
    class LogListener : TraceListener, INotifyPropertyChanged
    {
        private ObservableCollection<LogEntry> _logList;

        /// <summary>
        /// Only replacing the whole collection raises PropertyChanged; adding or removing items is
        /// reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<LogEntry> LogList
        {
            get
            {
                return _logList;
            }
            set
            {
                _logList = value;
                OnPropertyChanged("LogList");
            }
        }

        public override void Write(string message)
        {

        }

        public override void WriteLine(string message)
        {
           
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
            { handler(this, new PropertyChangedEventArgs(propertyName)); }
        }

        #endregion
    }
}
