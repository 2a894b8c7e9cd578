namespace Alvario.Infrastructure.Uninstall.Interfaces
{
    /// <summary>
    /// Empty enum: its only value is the default 0, and it has no name.
    /// </summary>
    public enum UninstallObjectState
    {
    }
}
