using System;
using Alvario.Infrastructure.Interfaces.AnalyticsEvents;

namespace Alvario.Infrastructure.Interfaces
{
    /// <summary>
    /// Logging entry points. The analytics ones take the event being logged as well as the message.
    /// </summary>
    public interface ILoggingOperation
    {
        void LoggingException(Exception exception);

        void LoggingGa(string message);

        void LoggingGataHub(IAnalyticsEvent analyticsEvent, string message);

        void LoggingGoogleAnalytics(IAnalyticsEvent analyticsEvent, string message);

        void LoggingInfo(string message);

        void LoggingMixPanel(IAnalyticsEvent analyticsEvent, string message);
    }
}
