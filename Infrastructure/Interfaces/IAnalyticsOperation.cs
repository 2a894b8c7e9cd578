using Alvario.Infrastructure.Interfaces.AnalyticsEvents;

namespace Alvario.Infrastructure.Interfaces
{
    /// <summary>
    /// The host's analytics sender.
    /// </summary>
    public interface IAnalyticsOperation
    {
        void SendAnalytics(IAnalyticsEvent analyticsEvent);
    }
}
