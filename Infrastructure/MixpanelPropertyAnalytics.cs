namespace Alvario.Infrastructure
{
    /// <summary>
    /// Only None is listed, so every Mixpanel property field holds None.
    /// </summary>
    public enum MixpanelPropertyAnalytics
    {
        None,
    }
}
