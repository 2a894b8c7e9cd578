/*
 * Cooperative cancellation and completion signal that can be nested into a tree. A request on a
 * parent propagates to every child created so far. A child created later inherits the requested
 * state at creation. Parent and children share one lock object, so the recursive request and
 * IsAllFinished walks run under one lock. Monitor allows re-entry on the same thread. Finishing
 * sets a manual-reset event for waiters and raises Finished on a new background thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ElbeTor.VelvoDor.Synchronization
{
    class CancelationObject
    {
        object syncRoot = new object();
        ManualResetEvent finished = new ManualResetEvent(false);
        List<CancelationObject> nestedCancelationObjects = new List<CancelationObject>();

        bool isCancelationRequested;
        bool isFinished;

        /// <summary>
        /// Read without the lock; workers poll this flag and stop on their own, since nothing here
        /// interrupts them.
        /// </summary>
        public bool IsCancelationRequested
        {
            get { return isCancelationRequested; }
        }

        public void RequestCancelation()
        {
            lock (syncRoot)
            {
                isCancelationRequested = true;

                for (int i = 0; i < nestedCancelationObjects.Count; i++)
                    nestedCancelationObjects[i].RequestCancelation();
            }
        }

        public bool IsFinished
        {
            get
            {
                lock (syncRoot)
                    return isFinished;
            }
        }

        /// <summary>
        /// True only when this object and every nested object, recursively, have called
        /// SetFinished.
        /// </summary>
        public bool IsAllFinished
        {
            get
            {
                lock (syncRoot)
                    return isFinished && nestedCancelationObjects.TrueForAll(co => co.IsAllFinished);
            }
        }

        public void SetFinished()
        {
            lock (syncRoot)
            {
                // Guards against a second call so the event is set and Finished is raised only
                // once.
                if (!isFinished)
                {
                    isFinished = true;
                    finished.Set();
                    RaiseFinishedAsync();
                }
            }
        }

        /// <summary>
        /// The event is manual-reset and never reset, so once finished, every current and later
        /// wait returns immediately.
        /// </summary>
        public void WaitForFinished()
        {
            finished.WaitOne();
        }

        public bool WaitForFinished(int millisecondsTimeout)
        {
            return finished.WaitOne(millisecondsTimeout, false);
        }

        public bool WaitForFinished(TimeSpan timeout)
        {
            return finished.WaitOne(timeout, false);
        }

        public CancelationObject CreateNested()
        {
            lock (syncRoot)
            {
                var cancelationObject = new CancelationObject();
                // Sharing the parent's lock object keeps cancellation propagation and finish
                // checks consistent across the whole tree.
                cancelationObject.syncRoot = syncRoot;
                cancelationObject.isCancelationRequested = isCancelationRequested;
                nestedCancelationObjects.Add(cancelationObject);
                return cancelationObject;
            }
        }

        public event Action<CancelationObject> Finished;

        void RaiseFinished()
        {
            var local = Finished;
            if (local != null)
                local(this);
        }

        /// <summary>
        /// Running handlers on a separate background thread keeps them out of the lock held by
        /// SetFinished. It also means they may run after SetFinished returns.
        /// </summary>
        void RaiseFinishedAsync()
        {
            var thread = new Thread(RaiseFinished);
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
