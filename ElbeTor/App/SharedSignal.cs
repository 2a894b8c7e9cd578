/*
 * Provides a one-shot signal backed by a ManualResetEvent, plus a tree of child signals that share
 * the root's lock object. Signal flips the signaled flag once, passes the event on and raises
 * Completed from a new thread. PropagateSignal separately marks this node and every descendant as
 * completed. The two flags are independent: signaling does not complete a node, and completing
 * does not signal it.
 */
namespace App {
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    
    
    internal class SharedSignal {
        
        private object syncRoot;
        
        private bool completed;
        
        private System.Threading.ManualResetEvent signalEvent;
        
        private bool signaled;
        
        /// <summary>
        /// Children are only ever added, never removed, so PropagateSignal reaches every child ever
        /// created.
        /// </summary>
        private System.Collections.Generic.List<SharedSignal> children;
        
        public SharedSignal() {
            this.syncRoot = new object();
            this.signalEvent = new System.Threading.ManualResetEvent(false);
            this.children = new System.Collections.Generic.List<SharedSignal>();
        }
        
        public bool IsCompleted {
            get {
                return this.completed;
            }
        }
        
        public void PropagateSignal() {
            object lockObject = syncRoot;
            bool lockTaken = false;
            try {
                InternalHolder88.Invoke(lockObject, ref lockTaken);
                completed = true;
                int index = 0;
                // Each child holds this same lock object, so the recursive calls re-enter it on
                // the same thread, which requires the acquire call to allow reentry.
                while (index < InstanceHolder090.Call(children)) {
                    InstanceHolder065.Call(children, index).PropagateSignal();
                    index += 1;
                }
            }
            finally {
                if (lockTaken) {
                    LockReleaseHolder.Invoke(lockObject);
                }
            }
        }
        
        public bool IsSignaled {
            get {
                object lockObject = syncRoot;
                bool lockTaken = false;
                try {
                    InternalHolder88.Invoke(lockObject, ref lockTaken);
                    return signaled;
                }
                finally {
                    if (lockTaken) {
                        LockReleaseHolder.Invoke(lockObject);
                    }
                }
            }
        }
        
        public void Signal() {
            object lockObject = syncRoot;
            bool lockTaken = false;
            try {
                InternalHolder88.Invoke(lockObject, ref lockTaken);
                // Later calls find signaled already set and do nothing, so the event call and the
                // Completed raise happen at most once per instance.
                if (!signaled) {
                    signaled = true;
                    SingletonHolder091.Call(signalEvent);
                    RaiseCompletedAsync();
                }
            }
            finally {
                if (lockTaken) {
                    LockReleaseHolder.Invoke(lockObject);
                }
            }
        }
        
        public void Wait() {
            SharedHolder075.Call(signalEvent);
        }
        
        public bool Wait(int millisecondsTimeout) {
            return SharedHolder096.Call(signalEvent, millisecondsTimeout, false);
        }
        
        public bool Wait(System.TimeSpan timeout) {
            return InstanceHolder015.Call(signalEvent, timeout, false);
        }
        
        public SharedSignal CreateChild() {
            object lockObject = syncRoot;
            bool lockTaken = false;
            try {
                InternalHolder88.Invoke(lockObject, ref lockTaken);
                SharedSignal child = new SharedSignal();
                // Sharing syncRoot makes one lock guard the whole tree. Copying completed means a
                // child created after PropagateSignal already reports completed, while its
                // signaled flag and event start fresh.
                child.syncRoot = syncRoot;
                child.completed = completed;
                Holder1202.Call(children, child);
                return child;
            }
            finally {
                if (lockTaken) {
                    LockReleaseHolder.Invoke(lockObject);
                }
            }
        }
        
        public event System.Action<SharedSignal> Completed;
        
        private void RaiseCompleted() {
            // Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call. Subscribers receive this instance.
            System.Action<SharedSignal> handler = Completed;
            if (handler != null) {
                HandlerInvoker.Call(handler, this);
            }
        }
        
        private void RaiseCompletedAsync() {
            // Handlers are bound to a separate thread's entry point rather than called inside
            // Signal's locked region.
            System.Threading.Thread thread = InstanceHolder117.Invoke(new System.Threading.ThreadStart(RaiseCompleted));
            ScrollPalette.Call(thread, false);
            Holder0152.Call(thread);
        }
    }
}
