using System.Collections.Concurrent;
using System.Collections.Generic;
using Alvario.Common.GoogleAnalytics;
using Alvario.Infrastructure;
using Alvario.Infrastructure.Interfaces;
using Alvario.Infrastructure.Interfaces.AnalyticsEvents;
using Xunit;

namespace Tests.AlvarioCommon
{
    /// <summary>
    /// Collects sends in a blocking collection so a test can wait for the ones the tracker's timer
    /// makes on another thread.
    /// </summary>
    internal class RecordingAnalyticsOperation : IAnalyticsOperation
    {
        public readonly BlockingCollection<IAnalyticsEvent> Sent = new BlockingCollection<IAnalyticsEvent>();

        public void SendAnalytics(IAnalyticsEvent analyticsEvent)
        {
            Sent.Add(analyticsEvent);
        }

        /// <summary>
        /// Points the tracker at a new recorder with every send condition met, or, with ready
        /// false, at none.
        /// </summary>
        public static RecordingAnalyticsOperation Attach(bool ready)
        {
            var tracker = AnalyticsTracker.Current;
            var operation = new RecordingAnalyticsOperation();
            tracker.AnalyticsOperation = ready ? operation : null;
            tracker.IsMainWindowsLoad = tracker.IsControllerLoad = tracker.PrivacyShareSystemInfo = ready;
            return operation;
        }
    }

    public class AnalyticsTrackerTests
    {
        [Fact]
        public void QueuedEventsAreSentByTheTimerOnceTheHostIsReadyEvenAfterAnAppLaunchEvent()
        {
            var tracker = AnalyticsTracker.Current;
            RecordingAnalyticsOperation.Attach(false);
            // A fresh queue keeps events left by other tests out of the count.
            tracker.AnalyticsEvents = new Queue<IAnalyticsEvent>();
            try
            {
                tracker.SendEvent(ScreensAnalytics.MainScreen, CategoryAnalytics.MaintenanceObj, ActionAnalytics.OperationByUser, "launch", null, StartAppType.AppLaunch);
                tracker.SendScreen(ScreensAnalytics.CleanTrash);
                tracker.SendEvent(ScreensAnalytics.CleanUsb, CategoryAnalytics.MaintenanceObj, ActionAnalytics.OperationByUser, "Usb", 5);
                Assert.Equal(3, tracker.AnalyticsEvents.Count);

                // From here the queued events go out on the timer, so each take below waits up to
                // 5 s.
                var operation = RecordingAnalyticsOperation.Attach(true);

                Assert.True(operation.Sent.TryTake(out var first, 5000));
                Assert.True(operation.Sent.TryTake(out var screen, 5000));
                Assert.Equal(new object[] { HitType.Screenview, ScreensAnalytics.CleanTrash }, new object[] { screen.Hit, screen.Screens });
                Assert.True(operation.Sent.TryTake(out var second, 5000));
                // Events arrive in the order they were queued, with the launch event first.
                Assert.Equal(new[] { "launch", "Usb" }, new[] { first.Label, second.Label });
                Assert.Equal(HitType.Event, second.Hit);
                Assert.Equal(ScreensAnalytics.CleanUsb, second.Screens);
                Assert.Equal(5L, second.Value);
            }
            finally
            {
                // Detach even on failure, because every test shares AnalyticsTracker.Current.
                RecordingAnalyticsOperation.Attach(false);
            }
        }

        [Fact]
        public void AnAppLaunchEventSendsTheWholeQueueAtOnceWhenTheHostIsReady()
        {
            var tracker = AnalyticsTracker.Current;
            var operation = RecordingAnalyticsOperation.Attach(true);
            try
            {
                tracker.SendEvent(ScreensAnalytics.Friends, CategoryAnalytics.MaintenanceObj, ActionAnalytics.OperationByUser, "launch", null, StartAppType.AppLaunch);

                // Checked with no wait, so the launch event must empty the queue within SendEvent
                // itself.
                Assert.Single(operation.Sent);
                Assert.Empty(tracker.AnalyticsEvents);
            }
            finally
            {
                RecordingAnalyticsOperation.Attach(false);
            }
        }
    }
}
