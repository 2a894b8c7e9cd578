/*
 * Pause gate for worker threads: setting Pause to true resets a manual-reset event, and setting it
 * to false sets the event again. Workers call a WaitForResume method at safe points and block
 * until the pause is lifted. The event starts signaled, so nothing blocks until Pause is first
 * set.
 */
using System;
using System.Threading;

namespace ElbeTor.VelvoDor.Synchronization
{
    class PauseObject
    {
        object pauseGetSetLockObj = new object();
        ManualResetEvent Resume = new ManualResetEvent(true);

        bool pause;
        public bool Pause
        {
            get
            {
                lock (pauseGetSetLockObj)
                    return pause;
            }
            set
            {
                lock (pauseGetSetLockObj)
                {
                    pause = value;

                    if (pause)
                        Resume.Reset();
                    else
                        Resume.Set();
                }
            }
        }

        public void WaitForResume()
        {
            Resume.WaitOne();
        }

        public bool WaitForResume(int millisecondsTimeout)
        {
            return Resume.WaitOne(millisecondsTimeout, false);
        }

        public bool WaitForResume(TimeSpan timeout)
        {
            return Resume.WaitOne(timeout, false);
        }

        /// <summary>
        /// Checks the flag first so an unpaused worker skips the wait entirely.
        /// </summary>
        public void WaitForResumeIfPause()
        {
            if (Pause)
                WaitForResume();
        }

        /// <summary>
        /// Returns true when not paused or when resumed within the timeout, and false when the
        /// timeout expired while still paused.
        /// </summary>
        public bool WaitForResumeIfPause(int millisecondsTimeout)
        {
            return !Pause || WaitForResume(millisecondsTimeout);
        }

        public bool WaitForResumeIfPause(TimeSpan timeout)
        {
            return !Pause || WaitForResume(timeout);
        }
    }
}
