namespace Alvario.Infrastructure
{
    /// <summary>
    /// Launch marker of an analytics event; ordinary user actions send None.
    /// </summary>
    public enum StartAppType
    {
        None,
        AppLaunch,
    }
}
