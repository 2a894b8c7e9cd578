using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SearchHelper.ExtensionModule.Finders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;


namespace SearchHelper.ExtensionModule
{
    /// <summary>
    /// Used to find a manage extensions.
    /// </summary>
    public class ExtensionManager
    {
        /// <summary>
        /// Event raises when extension finders finished scanning
        /// </summary>
        public event ThreadStart SearchComplete;
        /// <summary>
        /// Event raises when extension finder finds new extension
        /// </summary>
        public event Action<Extension> ExtensionFound;
        /// <summary>
        /// Event raises when extension finder removes extension
        /// </summary>
        public event Action<Extension> ExtensionRemoved;
        /// <summary>
        /// Event raises when extension manager removes old holder program and progress has been changed.
        /// </summary>
        public event Action<double> Progress;
        /// <summary>
        /// Event raises when clean complete.
        /// </summary>
        public event ThreadStart CleanComplete;
        /// <summary>
        /// Used to monitor removing extensin.
        /// </summary>
        public HolderProgramMonitor Monitor { get; set; }

        /// <summary>
        /// Finders run in this order for scanning, holder lookup and cleaning.
        /// </summary>
        List<ExtensionFinder> _finders = new List<ExtensionFinder>
        {
            new MicrosoftEdgeExtensionFinder(),
            new IePluginFinder(),
            new MozillaPluginFinder(),
            new OperaExtensionFinder(),
            new OperaDeveloperExtensionFinder(),
            new ChromeExtensionFinder(),
            new SafariExtensionFinder(),
            new GadgetFinder(),
            new WindowsProgramFinder()
        };

        /// <summary>
        /// Initialize simple manager.
        /// </summary>
        public ExtensionManager()
        {
            foreach (ExtensionFinder finder in _finders)
            {
                try
                {
                    // Forwards each finder's find event to this manager's ExtensionFound
                    // subscribers.
                    finder.ExtensionFound += (ext) => ExtensionFound?.Invoke(ext);
                    finder.SearchComplete += CheckSearchComplete;
                    finder.ExtensionRemoved += ExtensionRemovedHandler;
                }
                catch { }
            }

            Monitor = new HolderProgramMonitor();
        }

        private int _removedCount = 0;
        private int _totalCount = 0;

        /// <summary>
        /// Counts removals across all finders and reports progress as a percentage of _totalCount.
        /// For example, 3 removed of 12 marked gives 25.
        /// </summary>
        private void ExtensionRemovedHandler(Extension ext)
        {
            _removedCount++;

            if (ExtensionRemoved != null)
                ExtensionRemoved(ext);

            if (Progress != null)
                Progress(100d * _removedCount / _totalCount);
        }

        /// <summary>
        /// Called whenever any finder completes. SearchComplete is raised only when every finder's
        /// State is NotStarted at that moment.
        /// </summary>
        private void CheckSearchComplete()
        {
            lock (_finders)
            {
            bool anyActive = false;

            foreach (ExtensionFinder finder in _finders)
            {
                if (finder.State != FinderState.NotStarted)
                    anyActive = true;
            }

            // Raised once per scan, even when the last finders finish together.
            if (!anyActive && _scanning)
            {
                _scanning = false;
                if (SearchComplete != null)
                    SearchComplete();
            }
            }
        }

        private bool _scanning;

        /// <summary>
        /// Adds the number of results marked for deletion to _totalCount. It adds to the existing
        /// total rather than replacing it.
        /// </summary>
        private void GetTotalCount()
        {
            foreach (ExtensionFinder finder in _finders)
                _totalCount += finder.Results.FindAll(e => e.Entry != null && e.Entry.Delete == true).Count;
        }

        /// <summary>
        /// Start the searching
        /// </summary>
        public void StartScan()
        {
            // Holder programs are collected and closed through Monitor first. The finders start
            // only once monitoring has ended; a scan or clean still waiting for it is replaced.
            Monitor.Holders.Clear();
            Monitor.Holders.AddRange(GetHolderPrograms());
            Monitor.MonitoringEnded -= DoStartScan;
            Monitor.MonitoringEnded -= Monitor_MonitoringEndedBeforeClean;
            Monitor.MonitoringEnded += DoStartScan;
            Monitor.Start(1000);
        }

        private void DoStartScan()
        {
            // Each finder is stopped if it is not idle, then restarted. Every state is set before
            // any Find, so all finders are already counted as active while the first ones finish.
            lock (_finders)
            {
                foreach (ExtensionFinder sf in _finders)
                {
                    if (sf.State != FinderState.NotStarted)
                        sf.Stop();

                    sf.State = FinderState.WillBeStarted;
                }
                _scanning = true;
            }

            // A failure in one finder does not prevent the others from starting.
            foreach (ExtensionFinder sf in _finders)
            {
                try
                {
                    if (sf != null)
                    {
                        try
                        {
                            sf.Find();
                        }
                        catch { }
                    }
                }
                catch (Exception ex)
                { }
            }
        }

        /// <summary>
        /// Gets all easily removable holder programs
        /// </summary>
        /// <returns></returns>
        public ExtensionHolder[] GetHolderPrograms()
        {
            // Finders without a holder program return null and are left out.
            var hp = new List<ExtensionHolder>();

            try
            {
                foreach (ExtensionFinder finder in _finders)
                {
                    var holder = finder.GetHolderProgram();

                    if (holder != null)
                        hp.Add(holder);
                }
            }
            catch { }

            return hp.ToArray();
        }

        /// <summary>
        /// Remove extensions
        /// </summary>
        public void Clean()
        {
            try
            {
                // The total must be known before any removal so that Progress has a denominator.
                _removedCount = _totalCount = 0;
                GetTotalCount();
                Monitor.Holders.Clear();
                Monitor.Holders.AddRange(GetHolderPrograms());
                // A scan or clean still waiting for the monitor is replaced by this clean.
                Monitor.MonitoringEnded -= DoStartScan;
                Monitor.MonitoringEnded -= Monitor_MonitoringEndedBeforeClean;
                Monitor.MonitoringEnded += Monitor_MonitoringEndedBeforeClean;
                Monitor.Start(1000);
            }
            catch { }
        }

        private void Monitor_MonitoringEndedBeforeClean()
        {
            // Cleaning runs on a pool thread, so ExtensionRemoved, Progress and CleanComplete are
            // raised off the caller's thread.
            ThreadPool.QueueUserWorkItem(DoClean);
        }

        /// <summary>
        /// Used to remove extensions.
        /// </summary>
        /// <param name="o"></param>
        private void DoClean(object o)
        {
            // Finders clean one after another; a failure in one does not keep the others from
            // cleaning, and CleanComplete is raised after them all.
            try
            {
                // main task, removing ext from pc
                foreach (ExtensionFinder finder in _finders)
                {
                    try { finder.Clean(); }
                    catch { }
                }

                // notify that all operation complete
                if (CleanComplete != null)
                    CleanComplete();
            }
            catch { }
        }

        /// <summary>
        /// Cancel current operation
        /// </summary>
        public void StopScan()
        {
            Monitor.Stop();
            foreach (ExtensionFinder finder in _finders)
            {
                try { finder.Stop(); }
                catch { }
            }
        }
    }
}
