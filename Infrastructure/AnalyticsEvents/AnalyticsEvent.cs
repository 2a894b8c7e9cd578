using Alvario.Infrastructure.Interfaces.AnalyticsEvents;

namespace Alvario.Infrastructure.AnalyticsEvents
{
    /// <summary>
    /// Settable carrier for IAnalyticsEvent. An unset enum property holds its first member, and a
    /// null Value means the event carries no number.
    /// </summary>
    public class AnalyticsEvent : IAnalyticsEvent
    {
        public HitType Hit { get; set; }

        public ScreensAnalytics Screens { get; set; }

        public CategoryAnalytics Category { get; set; }

        public ActionAnalytics Action { get; set; }

        public string Label { get; set; }

        public long? Value { get; set; }

        public StartAppType StartApp { get; set; }

        public MixpanelEventAnalytics MixpanelEvent { get; set; }

        public MixpanelPropertyAnalytics MixpanelProperty { get; set; }

        /// <summary>
        /// Up to three Mixpanel property and value pairs; values are object, so any type passes.
        /// </summary>
        public object MixpanelValue { get; set; }

        public MixpanelPropertyAnalytics MixpanelSecondProperty { get; set; }

        public object MixpanelSecondValue { get; set; }

        public MixpanelPropertyAnalytics MixpanelThirdProperty { get; set; }

        public object MixpanelThirdValue { get; set; }
    }
}
