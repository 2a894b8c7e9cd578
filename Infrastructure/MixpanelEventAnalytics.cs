namespace Alvario.Infrastructure
{
    /// <summary>
    /// Kind of Mixpanel call an event makes: Track, People_Set or None.
    /// </summary>
    public enum MixpanelEventAnalytics
    {
        None,
        Track,
        People_Set,
    }
}
