using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SearchHelper.ExtensionModule.Finders;

namespace SearchHelper.ExtensionModule
{
    /// <summary>
    /// Closes the programs that hold the browsers' files and raises MonitoringEnded once none of
    /// them runs any more.
    /// </summary>
    public class HolderProgramMonitor
    {
        /// <summary>
        /// Raised once per Start; the subscribers are dropped after it is raised.
        /// </summary>
        public event ThreadStart MonitoringEnded;

        public List<ExtensionHolder> Holders { get; } = new List<ExtensionHolder>();

        private readonly object _sync = new object();
        private Timer _timer;
        private int _run;

        /// <summary>
        /// Checks the holders at once, then every interval milliseconds.
        /// </summary>
        public void Start(int interval)
        {
            lock (_sync)
            {
                _timer?.Dispose();
                _timer = new Timer(Check, ++_run, 0, interval);
            }
        }

        /// <summary>
        /// Stops the checks; MonitoringEnded is not raised for the current Start.
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                _timer?.Dispose();
                _timer = null;
                MonitoringEnded = null;
            }
        }

        private void Check(object run)
        {
            ThreadStart ended;

            lock (_sync)
            {
                if ((int)run != _run || _timer == null || CloseHolders())
                    return;

                _timer.Dispose();
                _timer = null;
                ended = MonitoringEnded;
                MonitoringEnded = null;
            }

            ended?.Invoke();
        }

        /// <summary>
        /// Asks every running holder process to close (killing it when it has no window) and
        /// tells whether any was still running.
        /// </summary>
        private bool CloseHolders()
        {
            bool running = false;

            foreach (ExtensionHolder holder in Holders)
            {
                if (string.IsNullOrEmpty(holder?.ProcessName))
                    continue;

                // Holders name their process with or without ".exe".
                foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(holder.ProcessName)))
                {
                    running = true;
                    try
                    {
                        if (!process.CloseMainWindow())
                            process.Kill();
                    }
                    catch { }
                }
            }

            return running;
        }
    }
}
