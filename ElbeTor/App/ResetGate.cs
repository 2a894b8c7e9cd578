/*
 * Wraps a ManualResetEvent behind an IsOpen flag that is read and written under a lock. Closing
 * the gate passes the event to the same call SharedSignal.Signal uses when it fires, and opening
 * passes it to a different call. The WaitIfOpen overloads wait only while the flag is set.
 */
namespace App {
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Windows;
    
    
    internal class ResetGate {
        
        private object syncRoot;
        
        private bool isOpen;
        
        private System.Threading.ManualResetEvent gateEvent;
        
        public ResetGate() {
            this.syncRoot = new object();
            this.gateEvent = new System.Threading.ManualResetEvent(false);
        }
        
        public bool IsOpen {
            get {
                object lockObject = syncRoot;
                bool lockTaken = false;
                // lockTaken records whether the acquire call succeeded, and the finally block
                // releases only then, so a failed acquire never releases a lock that is not held.
                try {
                    InternalHolder88.Invoke(lockObject, ref lockTaken);
                    return isOpen;
                }
                finally {
                    if (lockTaken) {
                        LockReleaseHolder.Invoke(lockObject);
                    }
                }
            }
            set {
                object lockObject = syncRoot;
                bool lockTaken = false;
                try {
                    InternalHolder88.Invoke(lockObject, ref lockTaken);
                    // The flag and the event are updated in one locked step, so a reader of IsOpen
                    // never sees a flag that disagrees with the last event call.
                    isOpen = value;
                    if (isOpen) {
                        Holder1122.Call(gateEvent);
                    }
                    else {
                        SingletonHolder091.Call(gateEvent);
                    }
                }
                finally {
                    if (lockTaken) {
                        LockReleaseHolder.Invoke(lockObject);
                    }
                }
            }
        }
        
        public void Wait() {
            SharedHolder075.Call(gateEvent);
        }
        
        public bool Wait(int millisecondsTimeout) {
            return SharedHolder096.Call(gateEvent, millisecondsTimeout, false);
        }
        
        public bool Wait(System.TimeSpan timeout) {
            return InstanceHolder015.Call(gateEvent, timeout, false);
        }
        
        public void WaitIfOpen() {
            if (IsOpen) {
                Wait();
            }
        }
        
        /// <summary>
        /// A false result means either that the gate was closed or that the wait ran out. The flag
        /// is checked under the lock but the wait happens after release, so the state may change in
        /// between.
        /// </summary>
        public bool WaitIfOpen(int millisecondsTimeout) {
            if (IsOpen) {
                return Wait(millisecondsTimeout);
            }
            return false;
        }
        
        public bool WaitIfOpen(System.TimeSpan timeout) {
            if (IsOpen) {
                return Wait(timeout);
            }
            return false;
        }
    }
}
