using System;
using System.Collections.Generic;
using System.Threading;

namespace SearchHelper.ExtensionModule.Finders
{
    /// <summary>
    /// Finds one program's extensions on its own thread and removes the marked ones.
    /// </summary>
    public abstract class ExtensionFinder
    {
        public virtual event Action<Extension> ExtensionFound;
        public virtual event Action<Extension> ExtensionRemoved;
        public event ThreadStart SearchComplete;
        public event ThreadStart CleanComplete;

        public FinderState State { get; set; }

        public List<Extension> Results { get; } = new List<Extension>();

        protected Thread FinderThread { get; set; }

        public abstract ExtensionHolder GetHolderProgram();

        public virtual void Find()
        {
            State = FinderState.Started;
        }

        public virtual void Clean()
        {
        }

        /// <summary>
        /// Ends the search thread, if any, and leaves the finder idle without raising SearchComplete.
        /// </summary>
        public void Stop()
        {
            Thread thread = FinderThread;

            if (thread != null && thread.IsAlive && thread != Thread.CurrentThread)
            {
                thread.Abort();
                thread.Join(1000);
            }

            State = FinderState.NotStarted;
        }

        /// <summary>
        /// The finder is idle again before SearchComplete is raised.
        /// </summary>
        protected void InvokeSearchComplete()
        {
            State = FinderState.NotStarted;
            SearchComplete?.Invoke();
        }

        protected void InvokeCleanComplete()
        {
            CleanComplete?.Invoke();
        }

        /// <summary>
        /// A point between items where the search thread gives way, so that Stop ends it there.
        /// </summary>
        protected void SleepPause()
        {
            Thread.Sleep(0);
        }

        protected bool MustExtensionBeDeleted(Extension extension)
        {
            return extension.Entry != null && extension.Entry.Delete;
        }
    }
}
