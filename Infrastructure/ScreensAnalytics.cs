namespace Alvario.Infrastructure
{
    /// <summary>
    /// Screen of an analytics event; the trash clean sends CleanTrash.
    /// </summary>
    public enum ScreensAnalytics
    {
        None,
        Friends,
        MainScreen,
        CleanUsb,
        CleanTrash,
    }
}
