using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;

namespace ElbeTor.VelvoDor.InternetHelper
{
    /// <summary>
    /// The framework's HTTP transfer: GET or POST into a stream, in the background or not, with progress,
    /// cancel and one completion event. RequestCompleted carries the destination stream and the error, if any;
    /// a cancelled transfer raises DownloadCanceled instead.
    /// </summary>
    internal class InternetHelper
    {
        /// <summary>
        /// 60 seconds. HttpWebRequest applies this to GetRequestStream and GetResponse, not to each
        /// body Read.
        /// </summary>
        private const int TimeoutMilliseconds = 60000;

        private const int BufferSize = 8192;

        /// <summary>
        /// Set by CancelDownload from another thread. Volatile makes the worker's loop see the
        /// change.
        /// </summary>
        private volatile bool isCancelled;

        private volatile HttpWebRequest request;

        public InternetHelper()
        {
            Headers = new Dictionary<string, string>();
        }

        public Dictionary<string, string> Headers { get; private set; }

        public string ContentType { get; set; }

        public event EventHandler<RequestCompletedEventArgs> RequestCompleted;

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public event EventHandler<DownloadCanceledEventArgs> DownloadCanceled;

        /// <summary>
        /// The flag is never cleared, so any later transfer on this instance also ends as
        /// cancelled.
        /// </summary>
        public void CancelDownload()
        {
            isCancelled = true;
            // request is null until the first transfer has created one.
            request?.Abort();
        }

        public void GetToStream(string url, Stream destination, bool runInBackground = true)
        {
            Start(() => Transfer(url, null, destination), runInBackground);
        }

        public void PostToStream(string url, byte[] data, Stream destination, bool runInBackground = true)
        {
            Start(() => Transfer(url, data, destination), runInBackground);
        }

        public static string UrlEncode(string value)
        {
            return value == null ? null : HttpUtility.UrlEncode(value);
        }

        /// <summary>
        /// Inline, the events are raised on the caller's thread. In the background they come from a
        /// pool thread, and handlers must marshal to a UI thread themselves.
        /// </summary>
        private static void Start(Action transfer, bool runInBackground)
        {
            if (runInBackground)
                ThreadPool.QueueUserWorkItem(_ => transfer());
            else
                transfer();
        }

        private void Transfer(string url, byte[] data, Stream destination)
        {
            Exception error = null;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                // Covers a cancel that came before the request existed. GetResponse then throws,
                // and the catch records the error.
                if (isCancelled)
                    request.Abort();
                request.Timeout = TimeoutMilliseconds;
                foreach (var header in Headers)
                    request.Headers[header.Key] = header.Value;
                if (data != null)
                {
                    request.Method = "POST";
                    request.ContentType = ContentType ?? "application/x-www-form-urlencoded";
                    request.ContentLength = data.Length;
                    using (var requestStream = request.GetRequestStream())
                        requestStream.Write(data, 0, data.Length);
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var responseStream = response.GetResponseStream())
                {
                    // ContentLength is -1 when the server sends none, so progress may report a
                    // total of -1.
                    long total = response.ContentLength;
                    long done = 0;
                    var buffer = new byte[BufferSize];
                    int read;
                    while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (isCancelled)
                        {
                            DownloadCanceled?.Invoke(this, new DownloadCanceledEventArgs());
                            // Returning here skips the final event block, so DownloadCanceled is
                            // raised once.
                            return;
                        }
                        destination.Write(buffer, 0, read);
                        done += read;
                        DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(done, total));
                    }
                }
                // Rewinds the destination for the consumer. This is skipped on error or cancel.
                if (destination.CanSeek)
                    destination.Position = 0;
            }
            catch (Exception ex)
            {
                error = ex;
            }
            // After a cancel, any error is dropped and only DownloadCanceled is raised.
            if (isCancelled)
                DownloadCanceled?.Invoke(this, new DownloadCanceledEventArgs());
            else
                RequestCompleted?.Invoke(this, new RequestCompletedEventArgs(destination, error));
        }
    }
}
