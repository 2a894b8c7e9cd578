/*
 * Reports download progress as a downloaded amount and a total. Both are stored exactly as passed
 * to the constructor and are read-only afterwards.
 */
using System;

namespace ElbeTor.VelvoDor.InternetHelper
{
  internal class DownloadProgressChangedEventArgs : EventArgs
  {
    private long downloadedSize;
    private long totalSize;

    public long DownloadedSize
    {
      get
      {
        return this.downloadedSize;
      }
    }

    public long TotalSize
    {
      get
      {
        return this.totalSize;
      }
    }

    public DownloadProgressChangedEventArgs(long downloaded, long totalSize)
    {
      this.downloadedSize = downloaded;
      this.totalSize = totalSize;
    }
  }
}
