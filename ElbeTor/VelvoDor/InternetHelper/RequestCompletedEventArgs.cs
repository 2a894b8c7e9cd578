/*
 * Holds the outcome of a request: the response stream, a success flag and an optional exception.
 */
using System;
using System.IO;

namespace ElbeTor.VelvoDor.InternetHelper
{
  internal class RequestCompletedEventArgs : EventArgs
  {
    private bool successful;
    private Exception error;
    private Stream data;

    public bool Successful
    {
      get
      {
        return this.successful;
      }
    }

    public Exception Error
    {
      get
      {
        return this.error;
      }
    }

    public Stream Data
    {
      get
      {
        return this.data;
      }
    }

    /// <summary>
    /// Leaves Error null even when successful is false.
    /// </summary>
    public RequestCompletedEventArgs(Stream data, bool successful)
    {
      this.data = data;
      this.successful = successful;
    }

    /// <summary>
    /// Success is derived from the exception: null means successful, and any exception marks the
    /// request as failed.
    /// </summary>
    public RequestCompletedEventArgs(Stream data, Exception ex)
      : this(data, ex == null)
    {
      this.error = ex;
    }
  }
}
