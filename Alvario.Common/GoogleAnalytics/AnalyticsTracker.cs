/*
 * Collects analytics events in one in-memory queue and hands them to an IAnalyticsOperation once
 * sending is allowed. Events enter through SendEvent or SendScreen. A one-shot timer first fires
 * 500 ms after the instance is created, then re-arms itself 200 ms after each run. Each run
 * dequeues at most one event and sends it on the thread pool. Sending needs AnalyticsOperation set
 * and IsMainWindowsLoad, IsControllerLoad and PrivacyShareSystemInfo all true; until then events
 * accumulate. Queue access goes through lockAnalytics, while the flags are read outside it.
 */
namespace Alvario.Common.GoogleAnalytics
{
    using System;
    using System.Collections.Generic;
    using Alvario.Infrastructure;
    using System.Threading.Tasks;
    using System.Threading;
    using Alvario.Infrastructure.AnalyticsEvents;
    using Alvario.Infrastructure.Interfaces;
    using Alvario.Infrastructure.Interfaces.AnalyticsEvents;
    using System.ComponentModel;

    public sealed  class AnalyticsTracker
    {
        #region Fields
        private static AnalyticsTracker _current;        
        private readonly object lockAnalytics = new object();
        private ActivationStatusEnum activationStatus;
        /// <summary>
        /// Kept one-shot and re-armed at the end of each callback, so callbacks never overlap.
        /// </summary>
        private Timer timerTrySendAnalytics;
        #endregion Fields
        #region Constructors
        private AnalyticsTracker()
        {
            this.timerTrySendAnalytics = new Timer(this.TrySendAnalytics, null, 500, Timeout.Infinite);
            // Starting on Friends means the first SendScreen with savePreviousScreen records
            // Friends as the previous screen.
            this.CurrentScreens = ScreensAnalytics.Friends;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Created on first access; constructing the instance starts the timer, so the first read
        /// of Current begins the 500 ms countdown.
        /// </summary>
        public static AnalyticsTracker Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new AnalyticsTracker();
                }

                return _current;
            }
        }
        public bool AcceptGdprTerms { get; set; }
        public ActivationStatusEnum ActivationStatus
        {
            get
            {
                return activationStatus;
            }
            set
            {
                // Once the status is Cracked it can no longer change; any other status can be
                // overwritten, including with Cracked.
                if (ActivationStatusEnum.Cracked != activationStatus)
                {
                    activationStatus = value;
                }                
            }
        }

        public IAnalyticsOperation AnalyticsOperation { get; set; }
        public ScreensAnalytics CurrentScreens { get; private set; }

        public bool IsControllerLoad { get; set; }
        public bool IsMainWindowsLoad { get; set; }
        public MixpanelValueAnalytics MixpanelValueAnalytics { get; set; }
        public ScreensAnalytics PreviousScreens { get; private set; }
        public bool PrivacyShareSystemInfo { get; set; }
        public MixpanelSourceAnalytics SourceApplication { get; set; }
        #endregion Properties
        #region Methods

        /// <summary>
        /// Add an event to an analytics events FIFO
        /// </summary>
        public void SendEvent(ScreensAnalytics screensAnalytics, CategoryAnalytics categoryAnalytics, ActionAnalytics actionAnalytics, string label = "",
            long? value = null, StartAppType startAppType = StartAppType.None)
        {
            var eventAnalytic = new AnalyticsEvent();

            eventAnalytic.Hit = HitType.Event;
            eventAnalytic.Screens = screensAnalytics;            
            eventAnalytic.Category = categoryAnalytics;
            eventAnalytic.Action = actionAnalytics;
            eventAnalytic.Label = label;
            eventAnalytic.Value = value;
            eventAnalytic.StartApp = startAppType;

            this.SendEvent(eventAnalytic);
        }

        /// <summary>
        /// Every event is queued first. An AppLaunch event drains the whole queue under the lock if
        /// all send conditions hold; otherwise the timer sends the queued events later.
        /// </summary>
        public void SendEvent(IAnalyticsEvent analyticsEvent)
        {
            // Any exception is swallowed, including a faulted send surfacing through Wait, and the
            // event involved has already been dequeued.
            try
            {
                lock (this.lockAnalytics)
                {
                    this.AnalyticsEvents.Enqueue(analyticsEvent);

                    if (analyticsEvent.StartApp == StartAppType.AppLaunch)
                    {
                        if (this.AnalyticsOperation == null)
                        {
                            return;
                        }

                        if (!this.IsMainWindowsLoad
                            || !this.IsControllerLoad)
                        {
                            return;
                        }

                        if (!this.PrivacyShareSystemInfo)
                        {
                            return;
                        }
                        
                        // Drains all queued events in FIFO order, including earlier ones. Each
                        // send runs as a task waited on for up to 2000 ms, after which the loop
                        // moves on while the task may still run. All of this holds the lock, so
                        // other callers and the timer wait meanwhile.
                        while (this.AnalyticsEvents.Count > 0)
                        {
                            var eventAnalytic = this.AnalyticsEvents.Dequeue();
                            // Null entries are dequeued and dropped without sending.
                            if (eventAnalytic != null)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.AnalyticsOperation.SendAnalytics(eventAnalytic);
                                }).Wait(2000);
                            }
                        }
                    }
                }                                
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Flags apply in order: getPreviousScreen replaces the argument, then savePreviousScreen
        /// copies the current screen, then saveScreen stores the argument. E.g. current A, previous
        /// B, with getPreviousScreen and savePreviousScreen set: sends B, previous becomes A,
        /// current becomes B.
        /// </summary>
        public void SendScreen(ScreensAnalytics screensAnalytics = ScreensAnalytics.None, bool saveScreen = true, bool savePreviousScreen = false, bool getPreviousScreen = false,
            bool fakeScreen = false)
        {
            if (getPreviousScreen)
            {
                screensAnalytics = this.PreviousScreens;
            }

            if (savePreviousScreen)
            {
                this.PreviousScreens = this.CurrentScreens;
            }

            if (saveScreen)
            {
                this.CurrentScreens = screensAnalytics;
            }

            // fakeScreen updates the stored screens without queuing a screen view.
            if (!fakeScreen)
            {
                this.SendEvent(new AnalyticsEvent { Hit = HitType.Screenview, Screens = screensAnalytics });
            }
        }
        /// <summary>
        /// Sends at most one event per tick, so a backlog drains at about one event every 200 ms
        /// plus dispatch time.
        /// </summary>
        private void TrySendAnalytics(object state)
        {
            try
            {
                // An unmet condition leaves the queue untouched, so events wait for a later tick.
                if (this.AnalyticsOperation == null)
                {
                    return;
                }

                if (!this.IsMainWindowsLoad)
                {
                    return;
                }

                if (!this.IsControllerLoad)
                {
                    return;
                }                

                if (!this.PrivacyShareSystemInfo)
                {
                    return;
                }

                lock (this.lockAnalytics)
                {
                    if (this.AnalyticsEvents.Count > 0)
                    {
                        var eventAnalytic = this.AnalyticsEvents.Dequeue();
                        if (eventAnalytic != null)
                        {
                            // The send is not awaited, so a slow send does not delay the next tick
                            // and sends from successive ticks can run at the same time.
                            ThreadPool.QueueUserWorkItem(ev =>
                            {
                            this.AnalyticsOperation.SendAnalytics(eventAnalytic);
                            });
                        }
                    }
                }              
            }
            catch (Exception)
            {
            }
            finally
            {
                // Re-arming in finally schedules the next attempt even after an unmet condition or
                // an exception.
                lock (this.lockAnalytics)
                {
                    if (this.timerTrySendAnalytics != null)
                    {
                        this.timerTrySendAnalytics.Change(200, Timeout.Infinite);
                    }
                }
            }
        }
        #endregion Methods
        #region Declarations
        public enum ActivationStatusEnum
        {
            [Description("free")]
            Free,
            [Description("paid1")]
            Buy,
            [Description("paid2")]
            Cracked,
        }
        #endregion Declarations
        /// <summary>
        /// Pending events, oldest first; both send paths dequeue from whatever queue this property
        /// holds at that moment.
        /// </summary>
        public Queue<IAnalyticsEvent> AnalyticsEvents { get; set; } = new Queue<IAnalyticsEvent>();
    }
}
