namespace Alvario.Infrastructure
{
    /// <summary>
    /// Licence state sent as an analytics label; the labels are the member names.
    /// </summary>
    public enum ActivationStatus
    {
        DemoMode,
        Activated,
    }
}
