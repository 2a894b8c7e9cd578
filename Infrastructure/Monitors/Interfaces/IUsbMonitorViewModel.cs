namespace Alvario.Infrastructure.Monitors.Interfaces
{
    /// <summary>
    /// The USB reminder window as the service's USB monitor calls it back.
    /// </summary>
    public interface IUsbMonitorViewModel
    {
        void UpdateUsbCleanProgress(double progress);

        void UsbCleanFinished(long cleanedSize, int numberOfCleanedItems, bool limitationDenied, bool securityDenied);
    }
}
