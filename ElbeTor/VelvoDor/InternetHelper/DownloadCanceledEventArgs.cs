/*
 * Event arguments with no data; raising the event alone signals the cancellation.
 */
using System;

namespace ElbeTor.VelvoDor.InternetHelper
{
  internal class DownloadCanceledEventArgs : EventArgs
  {
    public DownloadCanceledEventArgs()
    {
    }
  }
}
