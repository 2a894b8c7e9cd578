namespace Alvario.Infrastructure.Interfaces.AnalyticsEvents
{
    /// <summary>
    /// Read-only view of one event: the analytics fields plus up to three Mixpanel property and
    /// value pairs.
    /// </summary>
    public interface IAnalyticsEvent
    {
        HitType Hit { get; }

        ScreensAnalytics Screens { get; }

        CategoryAnalytics Category { get; }

        ActionAnalytics Action { get; }

        string Label { get; }

        /// <summary>
        /// Null when the event carries no numeric value.
        /// </summary>
        long? Value { get; }

        StartAppType StartApp { get; }

        MixpanelEventAnalytics MixpanelEvent { get; }

        MixpanelPropertyAnalytics MixpanelProperty { get; }

        object MixpanelValue { get; }

        MixpanelPropertyAnalytics MixpanelSecondProperty { get; }

        object MixpanelSecondValue { get; }

        MixpanelPropertyAnalytics MixpanelThirdProperty { get; }

        object MixpanelThirdValue { get; }
    }
}
