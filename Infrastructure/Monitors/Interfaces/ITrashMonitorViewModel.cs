namespace Alvario.Infrastructure.Monitors.Interfaces
{
    /// <summary>
    /// The trash reminder window as the service's trash monitor calls it back.
    /// </summary>
    public interface ITrashMonitorViewModel
    {
        void UpdateTrashCleanProgress(double progress);

        void UpdateTrashSize(long currentSize);

        void TrashCleanFinished(long cleanedSize, bool limitationDenied, bool securityDenied);
    }
}
