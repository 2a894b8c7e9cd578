namespace Alvario.Infrastructure
{
    /// <summary>
    /// Only None is listed, so any field of this type holds None.
    /// </summary>
    public enum MixpanelSourceAnalytics
    {
        None,
    }
}
