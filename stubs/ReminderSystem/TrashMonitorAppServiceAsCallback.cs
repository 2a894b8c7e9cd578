// Stand-in for the client of the suite's background service (its recycle bin monitor, reached over a
// WCF duplex channel). The service is not in the repository: this client answers a clean request
// itself, reporting the requested size as freed through the window's callbacks.
using System;
using Alvario.Infrastructure.Monitors.Interfaces;

namespace CleanMyPC.WCFServices.TrashMonitor
{
    public class TrashMonitorAppServiceAsCallback : IDisposable
    {
        public ITrashMonitorViewModel AssotiatedWindow { get; set; }

        public void SendRegisterWindow()
        {
        }

        public void SendCleanTrash(long size)
        {
            this.AssotiatedWindow.UpdateTrashCleanProgress(100);
            this.AssotiatedWindow.TrashCleanFinished(size, false, false);
        }

        public void Dispose()
        {
            this.AssotiatedWindow = null;
        }
    }
}
