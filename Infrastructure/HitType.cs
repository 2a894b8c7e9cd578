namespace Alvario.Infrastructure
{
    /// <summary>
    /// Kind of hit an analytics event carries in IAnalyticsEvent.Hit.
    /// </summary>
    public enum HitType
    {
        Screenview,
        Event,
        Transaction,
        Socia,
        Exception,
        Timing,
        Item,
        Pageview,
    }
}
