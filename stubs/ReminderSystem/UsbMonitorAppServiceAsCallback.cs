// Stand-in for the client of the suite's background service (its USB drive monitor, reached over a
// WCF duplex channel). The service is not in the repository: this client answers a clean request
// itself, reporting the requested size as freed.
using System;
using Alvario.Infrastructure.Monitors.Interfaces;

namespace CleanMyPC.WCFServices.UsbMonitor
{
    public class UsbMonitorAppServiceAsCallback : IDisposable
    {
        /// <summary>
        /// pnpId names the device the window is about; the service would watch and ignore it.
        /// </summary>
        public UsbMonitorAppServiceAsCallback(string pnpId)
        {
        }

        public IUsbMonitorViewModel AssotiatedWindow { get; set; }

        public void SendRegisterWindow()
        {
        }

        public void SendCleanTrash(long size)
        {
            this.AssotiatedWindow.UpdateUsbCleanProgress(100);
            this.AssotiatedWindow.UsbCleanFinished(size, 0, false, false);
        }

        public void SendAddToIgnoreList()
        {
        }

        public void Dispose()
        {
            this.AssotiatedWindow = null;
        }
    }
}
