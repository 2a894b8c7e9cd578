/*
 * Sends HTTP GET and POST requests through HttpWebRequest, either on the calling thread or on a
 * new thread, and reports each outcome through the Completed event and byte counts through
 * ProgressChanged. Each public pair, such as Get and ExecuteGet, builds a request with
 * CreateGetRequest or CreatePostRequest and then either discards the response, buffers it with
 * ReadToMemory, or copies it into a caller's stream with CopyResponse. The isCancelled and
 * isAborted flags and pauseGate are shared between the caller's thread and the transfer thread.
 * The same class also keeps license and trial state: RequestActivation posts a payload through
 * ExecutePostForStream, records the outcome in ValueStore and LicenseStore, and hands the result
 * back as unmanaged memory. GetLicenseStatus and ApplyTrial read those stores and can start an
 * activation themselves, and the static UrlEncode helpers escape UTF-8 bytes on their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ElbeTor.DalriTor.API;
using ElbeTor.DalriTor.Localization;
using Newtonsoft.Json;

namespace App
{
    internal class HttpDownloader
    {
        /// <summary>
        /// Static, so it is shared by every instance; the userAgent initializer copies it when each
        /// instance is created, and changing it later does not touch instances that already exist.
        /// </summary>
        private static string defaultUserAgent;
        private string baseUrl;
        /// <summary>
        /// Only CancelDownload assigns this field. The value stays on the instance across later
        /// requests and is read by CopyResponse before each read and again before each write.
        /// </summary>
        private bool isCancelled;
        /// <summary>
        /// Only AbortDownload assigns this field. CreatePostRequest checks it between body chunks,
        /// and the ExecutePost methods check it before asking for a response. CopyResponse never
        /// reads it.
        /// </summary>
        private bool isAborted;
        /// <summary>
        /// Static and guarded by activationLock, so every instance shares the same throttle on
        /// background activation refreshes. Null means no refresh has run yet in this process.
        /// </summary>
        private static DateTime? lastActivationCheck;
        /// <summary>
        /// Static lock object, so RefreshInBackground runs one at a time across all instances, not
        /// just within one instance.
        /// </summary>
        private static readonly object activationLock;
        /// <summary>
        /// Field initializers run before the constructor body, so the constructor then replaces
        /// this value with SdkInfo.UserAgent.
        /// </summary>
        private string userAgent = defaultUserAgent;
        private string contentType = StringTable.Get(12726);
        private Dictionary<string, string> headers = new Dictionary<string, string>();
        /// <summary>
        /// CreateGetRequest and CreatePostRequest turn this into whole milliseconds with
        /// Convert.ToInt32. A span above Int32.MaxValue milliseconds, about 24.8 days, throws
        /// OverflowException while the request is being built.
        /// </summary>
        private TimeSpan timeout = TimeSpan.FromSeconds(ConstantTable.GetDouble(5060));
        /// <summary>
        /// Sets the read buffer in CopyResponse, the starting capacity in ReadToMemory, and the
        /// largest body chunk in CreatePostRequest. It must be positive for a POST body to make
        /// progress, because each chunk is at most this size.
        /// </summary>
        private int bufferSize = ConstantTable.GetInt32(5068);
        /// <summary>
        /// Shared between the thread that calls Pause, Resume or CancelDownload and the transfer
        /// thread, which consults it through WaitIfOpen in CopyResponse.
        /// </summary>
        private ResetGate pauseGate = new ResetGate();

        /// <summary>
        /// Replaces the whole Headers dictionary with the one HeaderBuilder produces, so every
        /// request from a new instance carries those headers until Headers is set again.
        /// </summary>
        public HttpDownloader()
        {
            UserAgent = SdkInfo.UserAgent;
            Headers = new HeaderBuilder(StringTable.Get(12793)).Headers;
        }

        static HttpDownloader()
        {
            defaultUserAgent = "";
            lastActivationCheck = null;
            activationLock = new object();
        }

        /// <summary>
        /// Checks connectivity in three stages. It first opens a TCP connection to a primary host,
        /// then tries a fallback host, and if both fail it asks the default system proxy whether
        /// either host would be bypassed. Every exit returns a flag taken from ConstantTable. The
        /// TcpClient attempts block the calling thread until they connect or fail.
        /// </summary>
        public static bool IsOnline
        {
            get
            {
                try
                {
                    // The TcpClient(host, port) constructor resolves the host and connects
                    // synchronously. A failure throws a SocketException, which sends control to
                    // the fallback host.
                    new TcpClient(StringTable.Get(10574), ConstantTable.GetInt32(3820)).Close();
                    return ConstantTable.GetInt32(3824) != 0;
                }
                catch
                {
                    // The fallback host is kept in a variable because it is used twice: once for
                    // the second connection and again for the proxy check.
                    string fallbackHost = StringTable.Get(10603);
                    try
                    {
                        new TcpClient(fallbackHost, ConstantTable.GetInt32(3828)).Close();
                        return ConstantTable.GetInt32(3832) != 0;
                    }
                    catch
                    {
                        try
                        {
                            // WebRequest.DefaultWebProxy can be null. The resulting
                            // NullReferenceException, like a malformed URI from the concatenation,
                            // lands in the catch below and returns that branch's flag.
                            IWebProxy proxy = WebRequest.DefaultWebProxy;
                            if (!proxy.IsBypassed(new Uri(string.Concat(StringTable.Get(10626), StringTable.Get(10574))))
                                || !proxy.IsBypassed(new Uri(string.Concat(StringTable.Get(10626), fallbackHost))))
                            {
                                return ConstantTable.GetInt32(3836) != 0;
                            }
                        }
                        catch
                        {
                            return ConstantTable.GetInt32(3840) != 0;
                        }
                        // Reached only when the proxy reports that both URIs are bypassed.
                        return ConstantTable.GetInt32(3844) != 0;
                    }
                }
            }
        }

        public static string DefaultUserAgent
        {
            get
            {
                return defaultUserAgent;
            }
            set
            {
                defaultUserAgent = value;
            }
        }

        /// <summary>
        /// When set, each request URL is resolved against it with new Uri(Uri, string), following
        /// RFC 3986 rules. A base path ending in a/ plus b gives a/b, while a base ending in a
        /// replaces that last segment with b. When null, each url must be absolute or the Uri
        /// constructor throws.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                return baseUrl;
            }
            set
            {
                baseUrl = value;
            }
        }

        public string UserAgent
        {
            get
            {
                return userAgent;
            }
            set
            {
                userAgent = value;
            }
        }

        public string ContentType
        {
            get
            {
                return contentType;
            }
            set
            {
                contentType = value;
            }
        }

        /// <summary>
        /// Each entry is added to every request's header collection with WebHeaderCollection.Add.
        /// HttpWebRequest rejects restricted names such as User-Agent or Content-Type there with an
        /// ArgumentException, so those must go through UserAgent and ContentType. RequestActivation
        /// replaces this dictionary on the instance.
        /// </summary>
        public Dictionary<string, string> Headers
        {
            get
            {
                return headers;
            }
            set
            {
                headers = value;
            }
        }

        public TimeSpan Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
            }
        }

        public int BufferSize
        {
            get
            {
                return bufferSize;
            }
            set
            {
                bufferSize = value;
            }
        }

        /// <summary>
        /// Reads and writes the same gate state that Pause, Resume and CancelDownload set, so all
        /// four act on one shared state.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                return pauseGate.IsOpen;
            }
            set
            {
                pauseGate.IsOpen = value;
            }
        }

        /// <summary>
        /// The flag comes from ConstantTable. The transfer thread only sees it when it next reaches
        /// WaitIfOpen in CopyResponse, which happens after each read.
        /// </summary>
        public void Pause()
        {
            pauseGate.IsOpen = ConstantTable.GetInt32(3848) != 0;
        }

        public void Resume()
        {
            pauseGate.IsOpen = ConstantTable.GetInt32(3852) != 0;
        }

        public bool IsCancelled
        {
            get
            {
                return isCancelled;
            }
        }

        /// <summary>
        /// The cancel flag is written before the gate. If the gate change releases a waiting
        /// transfer thread, that thread already sees the flag when CopyResponse checks isCancelled
        /// right after WaitIfOpen.
        /// </summary>
        public void CancelDownload()
        {
            isCancelled = ConstantTable.GetInt32(3856) != 0;
            pauseGate.IsOpen = ConstantTable.GetInt32(3860) != 0;
        }

        public bool IsAborted
        {
            get
            {
                return isAborted;
            }
        }

        /// <summary>
        /// Has no effect on a response that is already being read. Only body upload and the step
        /// before GetResponse are checked.
        /// </summary>
        public void AbortDownload()
        {
            isAborted = ConstantTable.GetInt32(3864) != 0;
        }

        /// <summary>
        /// Prepends a fixed string to the given value, so callers pass only the part after that
        /// prefix. Calling it again replaces ContentType rather than adding to it.
        /// </summary>
        public void SetContentType(string value)
        {
            ContentType = string.Concat(StringTable.Get(10647), value);
        }

        /// <summary>
        /// ServicePointManager.Expect100Continue is process-wide, so setting it here affects every
        /// later HttpWebRequest in the application, not only this one. Timeout limits GetResponse,
        /// and ReadWriteTimeout limits each stream read, so a slow body is bounded per read, not
        /// overall.
        /// </summary>
        private HttpWebRequest CreateGetRequest(string url)
        {
            ServicePointManager.Expect100Continue = ConstantTable.GetInt32(3868) != 0;
            Uri target;
            if (baseUrl != null)
            {
                // BaseUrl must itself be an absolute URI here, or new Uri(baseUrl) throws
                // UriFormatException before any request is made.
                target = new Uri(new Uri(baseUrl), url);
            }
            else
            {
                target = new Uri(url);
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
            request.Proxy = WebRequest.GetSystemWebProxy();
            request.Credentials = CredentialCache.DefaultCredentials;
            request.UserAgent = userAgent;
            request.Method = StringTable.Get(10714);
            foreach (KeyValuePair<string, string> header in Headers)
            {
                request.Headers.Add(header.Key, header.Value);
            }
            int timeoutMilliseconds = Convert.ToInt32(timeout.TotalMilliseconds);
            request.Timeout = timeoutMilliseconds;
            request.ReadWriteTimeout = timeoutMilliseconds;
            return request;
        }

        /// <summary>
        /// Builds the request, opens the request stream and writes the whole body, so network
        /// errors and upload time happen here rather than in GetResponse. If isAborted becomes set
        /// during the upload, the request is aborted but still returned. Callers must check
        /// isAborted before calling GetResponse. A null data array throws NullReferenceException
        /// when ContentLength is set.
        /// </summary>
        private HttpWebRequest CreatePostRequest(string url, byte[] data)
        {
            ServicePointManager.Expect100Continue = ConstantTable.GetInt32(3872) != 0;
            Uri target;
            if (baseUrl != null)
            {
                target = new Uri(new Uri(baseUrl), url);
            }
            else
            {
                target = new Uri(url);
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
            request.Proxy = WebRequest.GetSystemWebProxy();
            request.Credentials = CredentialCache.DefaultCredentials;
            // This uses the UserAgent property where CreateGetRequest uses the field directly.
            // Both read the same userAgent value.
            request.UserAgent = UserAgent;
            request.Method = StringTable.Get(10721);
            int timeoutMilliseconds = Convert.ToInt32(timeout.TotalMilliseconds);
            request.Timeout = timeoutMilliseconds;
            request.ReadWriteTimeout = timeoutMilliseconds;
            request.ContentType = ContentType;
            // ContentLength is fixed before writing. This is why an aborted upload calls Abort
            // instead of Close below: closing a request stream that has fewer bytes than
            // ContentLength throws a WebException.
            request.ContentLength = data.Length;
            foreach (KeyValuePair<string, string> header in Headers)
            {
                request.Headers.Add(header.Key, header.Value);
            }
            // Opening the request stream is where the connection is made. Proxy, DNS or timeout
            // failures throw here and reach the catch block of the calling Execute method.
            Stream requestStream = request.GetRequestStream();
            int written = ConstantTable.GetInt32(3876);
            while (!isAborted && written != data.Length)
            {
                // Each chunk is whatever remains, capped by BufferSize. With 10000 bytes left and
                // BufferSize 4096, the chunks are 4096, then 4096, then 1808, after which written
                // equals data.Length and the loop ends.
                int chunkSize = Math.Min(data.Length - written, BufferSize);
                byte[] chunk = new byte[chunkSize];
                Array.Copy(data, written, chunk, ConstantTable.GetInt32(3880), chunkSize);
                // isAborted is checked again after the copy, so an abort that arrives between the
                // loop test and the write sends no further data.
                if (!isAborted)
                {
                    requestStream.Write(chunk, ConstantTable.GetInt32(3884), chunk.Length);
                    written += chunkSize;
                }
            }
            if (!isAborted)
            {
                requestStream.Close();
            }
            else
            {
                request.Abort();
            }
            return request;
        }

        /// <summary>
        /// Buffers the entire body and then seeks back to the start, so the caller reads it from
        /// the beginning. If CopyResponse closes the MemoryStream because of a cancel, Seek throws
        /// ObjectDisposedException, and the calling Execute method turns that into an error result.
        /// </summary>
        private Stream ReadToMemory(HttpWebResponse response)
        {
            MemoryStream memoryStream = new MemoryStream(bufferSize);
            CopyResponse(response, memoryStream);
            memoryStream.Seek(ConstantTable.GetInt32(3888), (SeekOrigin)ConstantTable.GetInt32(3892));
            return memoryStream;
        }

        /// <summary>
        /// Copies the body in BufferSize reads and raises ProgressChanged once before the first
        /// read and once after each write. The total passed along is response.ContentLength, which
        /// is -1 when the server sends no length. The nested finally blocks close the response
        /// stream and then the response, even when a read or write throws. On a normal finish the
        /// destination is left open for the caller. On cancellation it is closed and Finished is
        /// raised.
        /// </summary>
        private void CopyResponse(HttpWebResponse response, Stream destination)
        {
            long totalLength = response.ContentLength;
            try
            {
                Stream responseStream = response.GetResponseStream();
                try
                {
                    byte[] buffer = new byte[bufferSize];
                    int read = ConstantTable.GetInt32(3896);
                    long received = ConstantTable.GetInt32(3900);
                    pauseGate.WaitIfOpen();
                    OnProgressChanged(received, totalLength);
                    // isCancelled is tested before each Read, and the loop also ends when Read
                    // returns no more than the ConstantTable value. A cancel that arrives during a
                    // blocking Read only takes effect after that read returns.
                    while (!isCancelled && (read = responseStream.Read(buffer, ConstantTable.GetInt32(3908), buffer.Length)) > ConstantTable.GetInt32(3912))
                    {
                        // The wait comes after the read. A paused transfer therefore holds one
                        // buffer of data that has been read but not yet written, and a cancel
                        // during the pause throws that buffer away.
                        pauseGate.WaitIfOpen();
                        if (!isCancelled)
                        {
                            destination.Write(buffer, ConstantTable.GetInt32(3904), read);
                            received += read;
                            OnProgressChanged(received, totalLength);
                        }
                    }
                    // The destination is closed even when the caller supplied it, as in
                    // GetToStream. The caller's stream is therefore unusable after a cancelled
                    // transfer.
                    if (isCancelled)
                    {
                        destination.Close();
                        OnFinished();
                    }
                }
                finally
                {
                    responseStream.Close();
                }
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// When runInBackground is true, ExecuteDownload runs on a new thread and Completed is
        /// raised on that thread, so UI handlers must switch threads themselves. Otherwise the call
        /// blocks and Completed is raised on the caller's thread before Download returns.
        /// </summary>
        public void Download(string url, bool runInBackground = true)
        {
            if (runInBackground)
            {
                Thread thread = new Thread(() => OnCompleted(ExecuteDownload(url)));
                thread.IsBackground = ConstantTable.GetInt32(3916) != 0;
                thread.Start();
                return;
            }
            OnCompleted(ExecuteDownload(url));
        }

        /// <summary>
        /// Sends a GET and closes the response without reading the body, so the result carries no
        /// stream. A WebException for an error status, a timeout or a malformed URI is returned
        /// inside the result instead of being thrown.
        /// </summary>
        public StreamResultEventArgs ExecuteDownload(string url)
        {
            try
            {
                CreateGetRequest(url).GetResponse().Close();
                return new StreamResultEventArgs(null, ConstantTable.GetInt32(3920) != 0);
            }
            catch (Exception e)
            {
                return new StreamResultEventArgs(null, e);
            }
        }

        public void Get(string url, bool runInBackground = true)
        {
            if (runInBackground)
            {
                Thread thread = new Thread(() => OnCompleted(ExecuteGet(url)));
                thread.IsBackground = ConstantTable.GetInt32(3924) != 0;
                thread.Start();
                return;
            }
            OnCompleted(ExecuteGet(url));
        }

        /// <summary>
        /// Buffers the whole body in memory through ReadToMemory. The result's stream starts at
        /// position zero, and the caller owns it.
        /// </summary>
        public StreamResultEventArgs ExecuteGet(string url)
        {
            StreamResultEventArgs result;
            try
            {
                HttpWebResponse response = (HttpWebResponse)CreateGetRequest(url).GetResponse();
                result = new StreamResultEventArgs(ReadToMemory(response), ConstantTable.GetInt32(3928) != 0);
            }
            catch (Exception e)
            {
                result = new StreamResultEventArgs(null, e);
            }
            return result;
        }

        /// <summary>
        /// The destination is not owned here. It is written to and passed back in the result, but
        /// it is closed only when a transfer is cancelled.
        /// </summary>
        public void GetToStream(string url, Stream destination, bool runInBackground = true)
        {
            if (runInBackground)
            {
                Thread thread = new Thread(() => OnCompleted(ExecuteGetToStream(url, destination)));
                thread.IsBackground = ConstantTable.GetInt32(3932) != 0;
                thread.Start();
                return;
            }
            OnCompleted(ExecuteGetToStream(url, destination));
        }

        public StreamResultEventArgs ExecuteGetToStream(string url, Stream destination)
        {
            StreamResultEventArgs result;
            try
            {
                HttpWebResponse response = (HttpWebResponse)CreateGetRequest(url).GetResponse();
                CopyResponse(response, destination);
                result = new StreamResultEventArgs(destination, ConstantTable.GetInt32(3936) != 0);
            }
            catch (Exception e)
            {
                // The destination is passed back even on failure, so the caller can still reach
                // and dispose of a stream that may have been partly written.
                result = new StreamResultEventArgs(destination, e);
            }
            return result;
        }

        public void Post(string url, byte[] data, bool runInBackground = true)
        {
            if (runInBackground)
            {
                Thread thread = new Thread(() => OnCompleted(ExecutePost(url, data)));
                thread.IsBackground = ConstantTable.GetInt32(3940) != 0;
                thread.Start();
                return;
            }
            OnCompleted(ExecutePost(url, data));
        }

        /// <summary>
        /// The response is closed unread. An abort during upload skips GetResponse entirely and
        /// returns a result built without an exception.
        /// </summary>
        public StreamResultEventArgs ExecutePost(string url, byte[] data)
        {
            StreamResultEventArgs result;
            try
            {
                HttpWebRequest request = CreatePostRequest(url, data);
                if (!isAborted)
                {
                    request.GetResponse().Close();
                    result = new StreamResultEventArgs(null, ConstantTable.GetInt32(3944) != 0);
                }
                else
                {
                    result = new StreamResultEventArgs(null, ConstantTable.GetInt32(3948) != 0);
                }
            }
            catch (Exception e)
            {
                result = new StreamResultEventArgs(null, e);
            }
            return result;
        }

        /// <summary>
        /// Same threading rules as Post, but the response body is buffered in memory and returned.
        /// RequestActivation calls ExecutePostForStream directly, on the current thread.
        /// </summary>
        public void PostAsync(string url, byte[] data, bool runInBackground = true)
        {
            if (runInBackground)
            {
                Thread thread = new Thread(() => OnCompleted(ExecutePostForStream(url, data)));
                thread.IsBackground = ConstantTable.GetInt32(3952) != 0;
                thread.Start();
                return;
            }
            OnCompleted(ExecutePostForStream(url, data));
        }

        public StreamResultEventArgs ExecutePostForStream(string url, byte[] data)
        {
            StreamResultEventArgs result;
            try
            {
                HttpWebRequest request = CreatePostRequest(url, data);
                if (!isAborted)
                {
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    result = new StreamResultEventArgs(ReadToMemory(response), ConstantTable.GetInt32(3956) != 0);
                }
                else
                {
                    result = new StreamResultEventArgs(null, ConstantTable.GetInt32(3960) != 0);
                }
            }
            catch (Exception e)
            {
                result = new StreamResultEventArgs(null, e);
            }
            return result;
        }

        public void PostToStreamAsync(string url, byte[] data, Stream destination, bool runInBackground = true)
        {
            if (runInBackground)
            {
                Thread thread = new Thread(() => OnCompleted(ExecutePostToStream(url, data, destination)));
                thread.IsBackground = ConstantTable.GetInt32(3964) != 0;
                thread.Start();
                return;
            }
            OnCompleted(ExecutePostToStream(url, data, destination));
        }

        /// <summary>
        /// Uploads the body, then copies the response into the caller's stream. The abort path
        /// passes null as the stream, while the failure path passes the destination.
        /// </summary>
        public StreamResultEventArgs ExecutePostToStream(string url, byte[] data, Stream destination)
        {
            StreamResultEventArgs result;
            try
            {
                HttpWebRequest request = CreatePostRequest(url, data);
                if (!isAborted)
                {
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    CopyResponse(response, destination);
                    result = new StreamResultEventArgs(destination, ConstantTable.GetInt32(3968) != 0);
                }
                else
                {
                    result = new StreamResultEventArgs(null, ConstantTable.GetInt32(3972) != 0);
                }
            }
            catch (Exception e)
            {
                result = new StreamResultEventArgs(destination, e);
            }
            return result;
        }

        /// <summary>
        /// Builds a query from the machine SID, the product version and any
        /// ActivationParameters.Custom entries. Each key and value is escaped with
        /// Uri.EscapeDataString. A custom key that repeats one already present makes Dictionary.Add
        /// throw ArgumentException, and a null value makes EscapeDataString throw
        /// ArgumentNullException.
        /// </summary>
        private string BuildActivationUrl()
        {
            Logger.Debug(StringTable.Get(10730));
            string baseAddress = StringTable.Get(10767);
            Dictionary<string, string> queryParameters = new Dictionary<string, string>();
            queryParameters.Add(StringTable.Get(10834), MachineIdentity.MachineSid);
            queryParameters.Add(StringTable.Get(10847), System.Windows.Forms.Application.ProductVersion);
            if (ActivationParameters.Custom != null)
            {
                foreach (KeyValuePair<string, string> parameter in ActivationParameters.Custom)
                {
                    queryParameters.Add(parameter.Key, parameter.Value);
                }
            }
            IEnumerable<string> pairs = queryParameters.Select(p => string.Concat(Uri.EscapeDataString(p.Key), StringTable.Get(10291), Uri.EscapeDataString(p.Value)));
            // The pieces are joined with no separator of their own: the base address, then
            // SdkInfo.UserAgent, then the joined pairs. Any separator between those parts must
            // already be part of those strings.
            string url = string.Concat(baseAddress, SdkInfo.UserAgent, string.Join(StringTable.Get(1145), pairs));
            Logger.Debug(StringTable.Get(10874));
            return url;
        }

        /// <summary>
        /// Returns the address of unmanaged memory from Marshal.AllocHGlobal that holds an
        /// ActivationResultPrivate. Ownership passes to the caller, because only
        /// Marshal.FreeHGlobal releases that block. When offline it returns an error result without
        /// contacting the server. A non-zero statusCode overrides the default Status. The payload
        /// replaces this instance's UserAgent and Headers, which also affects later requests made
        /// through it.
        /// </summary>
        private long RequestActivation(string firstValue, string secondValue, string thirdValue, bool? keepUpToDate = null, int statusCode = 0)
        {
            ActivationResultPrivate result = default(ActivationResultPrivate);
            Logger.Debug(StringTable.Get(10931));
            if (IsOnline)
            {
                Logger.Debug(StringTable.Get(10976));
                Status status = (Status)ConstantTable.GetInt32(3976);
                if (statusCode != 0)
                {
                    status = (Status)statusCode;
                }
                ActivationClient client = new ActivationClient(firstValue, secondValue, thirdValue, status);
                client.KeepUpToDate = keepUpToDate;
                string payload = client.RequestPayload;
                UserAgent = SdkInfo.UserAgent;
                Headers = new HeaderBuilder(payload).Headers;
                Logger.Debug(StringTable.Get(11033));
                // Runs synchronously on the current thread, so the caller blocks for the whole
                // upload and response, limited by Timeout.
                StreamResultEventArgs response = ExecutePostForStream(StringTable.Get(11094), Encoding.UTF8.GetBytes(payload));
                bool activated = ConstantTable.GetInt32(3980) != 0;
                if (!response.Succeeded)
                {
                    Logger.Error(StringTable.Get(11226));
                    result.IsValid = ConstantTable.GetInt32(3984) != 0;
                    result.LocalError = (ErrorTypes)ConstantTable.GetInt32(3988);
                    result.Message = ErrorMessageTable.Instance.GetMessage((ErrorTypes)ConstantTable.GetInt32(3992));
                }
                else
                {
                    Logger.Debug(StringTable.Get(11321));
                    ServerResponse serverResponse = null;
                    // Starts with a non-null tuple, so BuildResult receives one even when decoding
                    // throws before DecodeResponse returns.
                    Tuple<bool, byte[], byte[]> decoded = new Tuple<bool, byte[], byte[]>(ConstantTable.GetInt32(3996) != 0, null, null);
                    try
                    {
                        // The body is read as text, Base64-decoded, and passed through
                        // DecodeResponse. The string ComputeHash returns for Item2 is then
                        // deserialized as JSON. A FormatException from non-Base64 text, or a JSON
                        // error, is logged below and leaves serverResponse null.
                        decoded = client.DecodeResponse(Convert.FromBase64String(StreamUtil.ReadToEnd(response.ResultStream, ConstantTable.GetInt32(4000) != 0)));
                        serverResponse = JsonConvert.DeserializeObject<ServerResponse>(client.ComputeHash(decoded.Item2));
                    }
                    catch (Exception)
                    {
                        Logger.Error(StringTable.Get(11384));
                    }
                    ActivationResultPrivate built = new ActivationResultBuilder().BuildResult(status, serverResponse, decoded, client);
                    result.LocalError = built.LocalError;
                    result.Message = built.Message;
                    result.ServerError = built.ServerError;
                    // Switches on the Status this request was sent with, not on anything the
                    // server returned. Other Status values keep result.IsValid at its default and
                    // write no license data.
                    switch (status)
                    {
                        case Status.Unset:
                            Logger.Debug(StringTable.Get(11443));
                            if (built.IsValid)
                            {
                                // Saving the license and clearing the trial stamps happen
                                // together, so a successful activation also ends any running
                                // trial.
                                LicenseStore.Instance.Save(serverResponse.License);
                                TrialTimeStampStore.Instance.Clear();
                                result.IsValid = ConstantTable.GetInt32(4004) != 0;
                                activated = ConstantTable.GetInt32(4008) != 0;
                            }
                            break;
                        case Status.Active:
                            if (built.IsValid)
                            {
                                LicenseStore.Instance.Save(serverResponse.License);
                                TrialTimeStampStore.Instance.Clear();
                                result.IsValid = ConstantTable.GetInt32(4012) != 0;
                                activated = ConstantTable.GetInt32(4016) != 0;
                            }
                            break;
                        case Status.Complete:
                            if (built.IsValid)
                            {
                                try
                                {
                                    // Builds the path from a special folder, the company and
                                    // product names and two fixed segments. File.Delete does not
                                    // throw when only the file is missing, but permission or other
                                    // IO errors go to the catch below and mark the result invalid.
                                    string licensePath = Environment.GetFolderPath((Environment.SpecialFolder)ConstantTable.GetInt32(4020));
                                    string[] pathParts = new string[ConstantTable.GetInt32(4024)];
                                    pathParts[ConstantTable.GetInt32(4028)] = licensePath;
                                    pathParts[ConstantTable.GetInt32(4032)] = System.Windows.Forms.Application.CompanyName;
                                    pathParts[ConstantTable.GetInt32(4036)] = System.Windows.Forms.Application.ProductName;
                                    pathParts[ConstantTable.GetInt32(4040)] = StringTable.Get(8383);
                                    pathParts[ConstantTable.GetInt32(4044)] = StringTable.Get(11504);
                                    licensePath = Path.Combine(pathParts);
                                    File.Delete(licensePath);
                                    result.IsValid = ConstantTable.GetInt32(4048) != 0;
                                }
                                catch
                                {
                                    Logger.Error(StringTable.Get(11527));
                                    result.IsValid = ConstantTable.GetInt32(4052) != 0;
                                    result.LocalError = (ErrorTypes)ConstantTable.GetInt32(4056);
                                }
                            }
                            break;
                    }
                }
                // Records the outcome under one key whenever the server was reached, with one of
                // two values depending on activated. GetLicenseStatus later reads this same key.
                ValueStore.Instance.SaveRecord(StringTable.Get(11614), activated ? StringTable.Get(11629) : StringTable.Get(6048), ConstantTable.GetInt32(4060) != 0);
                Logger.Debug(StringTable.Get(11632));
                // Marshal.SizeOf uses the boxed struct's marshalled layout. StructureToPtr copies
                // the fields into the new block, and the caller then reads it back with
                // Marshal.PtrToStructure.
                IntPtr resultPointer = Marshal.AllocHGlobal(Marshal.SizeOf(result));
                Marshal.StructureToPtr(result, resultPointer, ConstantTable.GetInt32(4064) != 0);
                return resultPointer.ToInt64();
            }
            // Offline path: a third value is stored under the same key, so GetLicenseStatus can
            // tell it apart from both online outcomes.
            Logger.Error(StringTable.Get(11679));
            result.IsValid = ConstantTable.GetInt32(4068) != 0;
            result.LocalError = (ErrorTypes)ConstantTable.GetInt32(4072);
            result.Message = ErrorMessageTable.Instance.GetMessage((ErrorTypes)ConstantTable.GetInt32(4076));
            ValueStore.Instance.SaveRecord(StringTable.Get(11614), StringTable.Get(11754), ConstantTable.GetInt32(4080) != 0);
            IntPtr offlinePointer = Marshal.AllocHGlobal(Marshal.SizeOf(result));
            Marshal.StructureToPtr(result, offlinePointer, ConstantTable.GetInt32(4084) != 0);
            return offlinePointer.ToInt64();
        }

        /// <summary>
        /// Returns a status code taken from ConstantTable. It first reads the stored activation
        /// record. If the record's second item does not match the expected key, it runs
        /// RequestActivation synchronously; otherwise it queues RefreshInBackground and carries on
        /// with the stored license. It then reads the license's expiration, beta, version and
        /// subscription fields. Each ReadLicenseField call loads and parses the license again. When
        /// a time limit applies or has passed, the beta result takes precedence over the version
        /// result, which takes precedence over a fixed fallback code.
        /// </summary>
        private int GetLicenseStatus()
        {
            Logger.Debug(StringTable.Get(11757));
            Tuple<string, string> record = ValueStore.Instance.LoadRecord(StringTable.Get(11614));
            bool hasLicense = !string.Equals(record.Item1, StringTable.Get(6048))
                ? ConstantTable.GetInt32(4088) != 0
                : ConstantTable.GetInt32(4092) != 0;
            if (!record.Item2.Equals(StringTable.Get(11614), (StringComparison)ConstantTable.GetInt32(4096)))
            {
                // Reads the block RequestActivation filled as an ActivationResult. Its layout must
                // match ActivationResultPrivate for IsValid to be read from the right place.
                ActivationResult activation = (ActivationResult)Marshal.PtrToStructure(new IntPtr(RequestActivation("", "", "", ConstantTable.GetInt32(4100) != 0, ConstantTable.GetInt32(4104))), typeof(ActivationResult));
                if (!activation.IsValid)
                {
                    hasLicense = ConstantTable.GetInt32(4112) != 0;
                }
            }
            else
            {
                // The refresh runs on a thread-pool thread. Its result is discarded, and this call
                // goes on using the license already stored.
                ThreadPool.QueueUserWorkItem(new WaitCallback(RefreshInBackground));
            }
            if (!hasLicense)
            {
                return ConstantTable.GetInt32(4116);
            }
            object expirationValue = ReadLicenseField(ConstantTable.GetInt32(4120));
            object betaValue = ReadLicenseField(ConstantTable.GetInt32(4152));
            object versionValue = ReadLicenseField(ConstantTable.GetInt32(4184));
            object subscriptionValue = ReadLicenseField(ConstantTable.GetInt32(4216));
            object subscriptionExpirationValue = ReadLicenseField(ConstantTable.GetInt32(4248));
            // A missing license file, or a null expiration field, returns early before beta,
            // version or subscription are considered.
            if (expirationValue == null)
            {
                return ConstantTable.GetInt32(4312);
            }
            bool? betaStatus = null;
            int? versionStatus = null;
            if (betaValue != null)
            {
                bool isBeta;
                // A value that bool.TryParse rejects leaves betaStatus null, so the beta field
                // then has no effect on the result.
                if (bool.TryParse(betaValue.ToString(), out isBeta))
                {
                    if (isBeta && !SuffixCondition.Check())
                    {
                        betaStatus = ConstantTable.GetInt32(4316) != 0;
                    }
                    else
                    {
                        betaStatus = ConstantTable.GetInt32(4320) != 0;
                    }
                }
            }
            if (versionValue != null)
            {
                // new Version throws if ProductVersion is not a plain dotted version, and that
                // exception leaves GetLicenseStatus.
                Version currentVersion = new Version(System.Windows.Forms.Application.ProductVersion);
                string versionText = string.Empty;
                Version expirationVersion = null;
                if (!versionValue.ToString().Contains(StringTable.Get(11800)))
                {
                    string rawVersion = versionValue.ToString();
                    char[] trimChars = new char[ConstantTable.GetInt32(4324)];
                    trimChars[ConstantTable.GetInt32(4328)] = (char)ConstantTable.GetInt32(4332);
                    versionText = rawVersion.Trim(trimChars);
                }
                else
                {
                    string replacedVersion = versionValue.ToString().Replace(StringTable.Get(11800), StringTable.Get(11803));
                    char[] trimChars = new char[ConstantTable.GetInt32(4336)];
                    trimChars[ConstantTable.GetInt32(4340)] = (char)ConstantTable.GetInt32(4344);
                    versionText = replacedVersion.Trim(trimChars);
                }
                // A version text that cannot be parsed is logged and leaves versionStatus null, so
                // only expiration and beta decide the code.
                if (Version.TryParse(versionText, out expirationVersion))
                {
                    if (SuffixCondition.Check())
                    {
                        // With both versions at 2.1.0, the <= comparison holds and the <
                        // comparison does not. An equal version therefore counts as within the
                        // limit only when SuffixCondition.Check passes.
                        versionStatus = currentVersion <= expirationVersion ? ConstantTable.GetInt32(4352) : ConstantTable.GetInt32(4348);
                    }
                    else
                    {
                        versionStatus = currentVersion < expirationVersion ? ConstantTable.GetInt32(4360) : ConstantTable.GetInt32(4356);
                    }
                }
                else
                {
                    Logger.Error(StringTable.Get(11822));
                }
            }
            // Convert.ToInt64 and Convert.ToBoolean treat a null object as 0 and false. A
            // subscription flag that is true but has a null subscription expiration therefore
            // gives 0 and takes the zero-expiration branch.
            long expiration = Convert.ToInt64(expirationValue);
            if (subscriptionValue != null)
            {
                if (Convert.ToBoolean(subscriptionValue))
                {
                    expiration = Convert.ToInt64(subscriptionExpirationValue);
                }
            }
            // An expiration of zero skips the date check entirely, and the status then depends
            // only on the beta and version results.
            if (expiration == 0L)
            {
                if (betaStatus.HasValue)
                {
                    if (!betaStatus.Value)
                    {
                        return ConstantTable.GetInt32(4364);
                    }
                    return ConstantTable.GetInt32(4368);
                }
                if (versionStatus.HasValue)
                {
                    return versionStatus.Value;
                }
                return ConstantTable.GetInt32(4372);
            }
            DateTime epoch = new DateTime(ConstantTable.GetInt32(4376), ConstantTable.GetInt32(4380), ConstantTable.GetInt32(4384), ConstantTable.GetInt32(4388), ConstantTable.GetInt32(4392), ConstantTable.GetInt32(4396), ConstantTable.GetInt32(4400), (DateTimeKind)ConstantTable.GetInt32(4404));
            // The stored expiration counts seconds from the epoch built above, so 86400 means one
            // day after it. AddSeconds throws ArgumentOutOfRangeException if the sum falls outside
            // the DateTime range.
            if (epoch.AddSeconds(expiration) < DateTime.UtcNow)
            {
                if (betaStatus.HasValue)
                {
                    if (!betaStatus.Value)
                    {
                        return ConstantTable.GetInt32(4408);
                    }
                    return ConstantTable.GetInt32(4412);
                }
                if (versionStatus.HasValue)
                {
                    return versionStatus.Value;
                }
                return ConstantTable.GetInt32(4416);
            }
            return ConstantTable.GetInt32(4420);
        }

        /// <summary>
        /// Loads the stored license bytes and parses them as UTF-8 JSON every time it is called,
        /// then returns the property chosen by the field number. Field 0 maps to ActivationId. A
        /// field number that matches none of the checks returns null, and so does a missing
        /// license, so callers must handle null. Value types come back boxed.
        /// </summary>
        private object ReadLicenseField(int field)
        {
            string format = StringTable.Get(11919);
            object[] args = new object[ConstantTable.GetInt32(4424)];
            args[ConstantTable.GetInt32(4428)] = field;
            Logger.Debug(format, args);
            byte[] data = LicenseStore.Instance.Load();
            if (data == null)
            {
                return null;
            }
            LicenseInfo license = JsonConvert.DeserializeObject<LicenseInfo>(Encoding.UTF8.GetString(data));
            if (field == 0)
            {
                return license.ActivationId;
            }
            if (field == ConstantTable.GetInt32(4432))
            {
                return license.Name;
            }
            if (field == ConstantTable.GetInt32(4436))
            {
                return license.Email;
            }
            if (field == ConstantTable.GetInt32(4440))
            {
                return license.ActivationDate;
            }
            if (field == ConstantTable.GetInt32(4444))
            {
                return license.ExpirationDate;
            }
            if (field == ConstantTable.GetInt32(4448))
            {
                return license.ExpirationVersion;
            }
            if (field == ConstantTable.GetInt32(4452))
            {
                return license.ActivationTag;
            }
            if (field == ConstantTable.GetInt32(4456))
            {
                return license.BetaOnly;
            }
            if (field == ConstantTable.GetInt32(4460))
            {
                return license.BundleId;
            }
            if (field == ConstantTable.GetInt32(4464))
            {
                return license.Subscription;
            }
            if (field == ConstantTable.GetInt32(4468))
            {
                return license.SubscriptionExpirationDate;
            }
            if (field == ConstantTable.GetInt32(4472))
            {
                return license.SubscriptionUpdateDate;
            }
            return null;
        }

        /// <summary>
        /// Returns false-like or true-like flags from ConstantTable. It calls GetLicenseStatus
        /// twice, and each call can itself run RequestActivation or queue a refresh, so starting a
        /// trial can cause network traffic. A stored license whose expiration is still in the
        /// future stops the trial from being written.
        /// </summary>
        private bool ApplyTrial(long trialInfoPointer)
        {
            Logger.Debug(StringTable.Get(11978));
            // A pointer at or below the threshold is rejected before any work is done. Otherwise
            // it must point to memory laid out as TrialType.
            if (trialInfoPointer <= ConstantTable.GetInt32(4476))
            {
                return ConstantTable.GetInt32(4480) != 0;
            }
            if (GetLicenseStatus() == ConstantTable.GetInt32(4512))
            {
                Logger.Info(StringTable.Get(12023));
                return ConstantTable.GetInt32(4516) != 0;
            }
            if (GetLicenseStatus() == ConstantTable.GetInt32(4548))
            {
                Logger.Info(StringTable.Get(12136));
                return ConstantTable.GetInt32(4552) != 0;
            }
            object expirationValue = ReadLicenseField(ConstantTable.GetInt32(4556));
            if (expirationValue != null)
            {
                long expiration = Convert.ToInt64(expirationValue);
                DateTime epoch = new DateTime(ConstantTable.GetInt32(4588), ConstantTable.GetInt32(4592), ConstantTable.GetInt32(4596), ConstantTable.GetInt32(4600), ConstantTable.GetInt32(4604), ConstantTable.GetInt32(4608), ConstantTable.GetInt32(4612), (DateTimeKind)ConstantTable.GetInt32(4616));
                if (epoch.AddSeconds(expiration) > DateTime.UtcNow)
                {
                    Logger.Info(StringTable.Get(12229));
                    return ConstantTable.GetInt32(4620) != 0;
                }
            }
            // The pointer is read only after the early checks. When it is read, it must address a
            // block with TrialType's marshalled layout.
            TrialType trialInfo = (TrialType)Marshal.PtrToStructure(new IntPtr(trialInfoPointer), typeof(TrialType));
            TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(ConstantTable.GetInt32(4624), ConstantTable.GetInt32(4628), ConstantTable.GetInt32(4632), ConstantTable.GetInt32(4636), ConstantTable.GetInt32(4640), ConstantTable.GetInt32(4644), ConstantTable.GetInt32(4648), (DateTimeKind)ConstantTable.GetInt32(4652));
            long now = (long)sinceEpoch.TotalSeconds;
            long trialEnd = ConstantTable.GetInt32(4656);
            long trialLength = ConstantTable.GetInt32(4660);
            // The trial flags are applied in sequence, and each later one overwrites the earlier
            // values. With UseDefaultTrial and UseCustomTrial both set and CustomTrialLength 600,
            // the result is an end of now + 600 and a length of 600.
            if (trialInfo.UseShortTrial)
            {
                trialEnd = now + ConstantTable.GetInt32(4664);
                trialLength = ConstantTable.GetInt32(4668);
            }
            if (trialInfo.UseDefaultTrial)
            {
                trialEnd = now + ConstantTable.GetInt32(4672);
                trialLength = ConstantTable.GetInt32(4676);
            }
            if (trialInfo.UseExtendedTrial)
            {
                trialEnd = now + ConstantTable.GetInt32(4680) + ConstantTable.GetInt32(4684);
                trialLength = ConstantTable.GetInt32(4688);
            }
            if (trialInfo.UseLongTrial)
            {
                trialEnd = now + ConstantTable.GetInt32(4692);
                trialLength = ConstantTable.GetInt32(4696);
            }
            if (trialInfo.UseCustomTrial)
            {
                trialEnd = now + trialInfo.CustomTrialLength;
                trialLength = trialInfo.CustomTrialLength;
            }
            // Stores both the end time and the length. GetTrialDaysLeft needs both to work out
            // elapsed time.
            TrialTimeStampStore.Instance.Save(trialEnd, trialLength, ConstantTable.GetInt32(4700) != 0);
            Logger.Debug(StringTable.Get(12322));
            return ConstantTable.GetInt32(4704) != 0;
        }

        /// <summary>
        /// Returns daysUsed and totalDays, or a sentinel pair when either stored stamp equals its
        /// ConstantTable sentinel. Elapsed time is length minus the seconds remaining. Just after
        /// ApplyTrial, end equals now plus length, so remaining equals length and elapsed is 0.
        /// After the end, remaining goes negative and elapsed exceeds length.
        /// </summary>
        private Tuple<int, int> GetTrialDaysLeft()
        {
            Logger.Debug(StringTable.Get(12369));
            Tuple<long, long> timeStamps = TrialTimeStampStore.Instance.Load();
            if (timeStamps.Item1 == ConstantTable.GetInt32(4708) || timeStamps.Item2 == ConstantTable.GetInt32(4712))
            {
                return Tuple.Create(ConstantTable.GetInt32(4716), ConstantTable.GetInt32(4720));
            }
            TimeSpan sinceEpoch = DateTime.UtcNow - new DateTime(ConstantTable.GetInt32(4724), ConstantTable.GetInt32(4728), ConstantTable.GetInt32(4732), ConstantTable.GetInt32(4736), ConstantTable.GetInt32(4740), ConstantTable.GetInt32(4744), ConstantTable.GetInt32(4748), (DateTimeKind)ConstantTable.GetInt32(4752));
            long now = (long)sinceEpoch.TotalSeconds;
            long remaining = timeStamps.Item1 - now;
            long elapsed = timeStamps.Item2 - remaining;
            // Math.Round uses banker's rounding by default, so exact halves go to the even number.
            // When rounding gives zero, Math.Ceiling with the second divisor gives a non-zero
            // count as soon as any time has elapsed.
            int daysUsed = (int)Math.Round(elapsed / ConstantTable.GetDouble(4756));
            if (daysUsed == 0)
            {
                daysUsed = (int)Math.Ceiling(elapsed / ConstantTable.GetDouble(4764));
            }
            // Integer division truncates, so a length that is not a whole multiple of the divisor
            // loses its remainder.
            int totalDays = (int)(timeStamps.Item2 / ConstantTable.GetInt32(4772));
            Logger.Debug(StringTable.Get(12410));
            return Tuple.Create(daysUsed, totalDays);
        }

        /// <summary>
        /// Returns the stored end time and length unchanged, or a fixed sentinel pair when either
        /// stamp equals its ConstantTable sentinel.
        /// </summary>
        private Tuple<long, long> GetTrialPeriod()
        {
            Logger.Debug(StringTable.Get(12451));
            Tuple<long, long> timeStamps = TrialTimeStampStore.Instance.Load();
            if (timeStamps.Item1 == ConstantTable.GetInt32(4776) || timeStamps.Item2 == ConstantTable.GetInt32(4780))
            {
                return Tuple.Create((long)ConstantTable.GetInt32(4784), (long)ConstantTable.GetInt32(4788));
            }
            Logger.Debug(StringTable.Get(12498));
            return Tuple.Create(timeStamps.Item1, timeStamps.Item2);
        }

        private Tuple<long, long> LoadTrialTimeStamps()
        {
            return TrialTimeStampStore.Instance.Load();
        }

        /// <summary>
        /// The third argument to SaveRecord comes from ConstantTable, so callers cannot choose it.
        /// </summary>
        private bool SaveRecord(string key, string value)
        {
            return ValueStore.Instance.SaveRecord(key, value, ConstantTable.GetInt32(4792) != 0);
        }

        private Tuple<string, string> LoadRecord(string key)
        {
            return ValueStore.Instance.LoadRecord(key);
        }

        private Tuple<string, int> IncrementRecord(string key, int days)
        {
            return ValueStore.Instance.IncrementRecord(key, days);
        }

        private long GetTrialStart()
        {
            return TrialTimeStampStore.Instance.GetStartTime();
        }

        /// <summary>
        /// Convert.ToBoolean(null) is false, so a missing license or a null field gives the same
        /// code as a false flag.
        /// </summary>
        private int GetFlagStatus()
        {
            if (!Convert.ToBoolean(ReadLicenseField(ConstantTable.GetInt32(4796))))
            {
                return ConstantTable.GetInt32(4828);
            }
            return ConstantTable.GetInt32(4832);
        }

        /// <summary>
        /// Encodes the string as UTF-8, escapes the bytes, and decodes the result as ASCII. A null
        /// input returns null, not an empty string.
        /// </summary>
        public static string UrlEncode(string value)
        {
            if (value == null)
            {
                return null;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            return Encoding.ASCII.GetString(UrlEncodeBytes(bytes, ConstantTable.GetInt32(4836), bytes.Length, ConstantTable.GetInt32(4840) != 0));
        }

        public static string UrlEncode(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }
            return Encoding.ASCII.GetString(UrlEncodeBytes(bytes, ConstantTable.GetInt32(4844), bytes.Length, ConstantTable.GetInt32(4848) != 0));
        }

        /// <summary>
        /// EncodeBytes returns the input array itself when nothing needs escaping. With
        /// alwaysCreateNewArray set, that array is cloned, so the caller never receives the array
        /// it passed in.
        /// </summary>
        private static byte[] UrlEncodeBytes(byte[] bytes, int offset, int count, bool alwaysCreateNewArray)
        {
            byte[] encoded = EncodeBytes(bytes, offset, count);
            if (!alwaysCreateNewArray || encoded == null || encoded != bytes)
            {
                return encoded;
            }
            return (byte[])encoded.Clone();
        }

        /// <summary>
        /// Works in two passes. The first counts bytes that need escaping, which fixes the output
        /// size. The second fills the output. When the counts are both zero, the input array is
        /// returned as is. Each byte is cast to char, so bytes above 127 are judged as code points
        /// U+0080 to U+00FF.
        /// </summary>
        private static byte[] EncodeBytes(byte[] bytes, int offset, int count)
        {
            int spaceCount = ConstantTable.GetInt32(4852);
            int unsafeCount = ConstantTable.GetInt32(4856);
            for (int i = ConstantTable.GetInt32(4860); i < count; i += ConstantTable.GetInt32(4876))
            {
                char ch = (char)bytes[offset + i];
                if (ch == ConstantTable.GetInt32(4864))
                {
                    spaceCount += ConstantTable.GetInt32(4868);
                }
                else if (!IsUrlSafeChar(ch))
                {
                    unsafeCount += ConstantTable.GetInt32(4872);
                }
            }
            if (spaceCount == 0 && unsafeCount == 0)
            {
                return bytes;
            }
            // A byte counted in spaceCount is replaced one-for-one and adds no length. Only the
            // unsafe bytes, each written as a marker and two IntToHex digits, make the output
            // longer than count.
            byte[] encoded = new byte[count + unsafeCount * ConstantTable.GetInt32(4880)];
            int position = ConstantTable.GetInt32(4884);
            for (int i = ConstantTable.GetInt32(4888); i < count; i += ConstantTable.GetInt32(4936))
            {
                byte value = bytes[offset + i];
                char ch = (char)value;
                if (IsUrlSafeChar(ch))
                {
                    encoded[position] = value;
                    position += ConstantTable.GetInt32(4892);
                }
                else if (ch == ConstantTable.GetInt32(4896))
                {
                    encoded[position] = (byte)ConstantTable.GetInt32(4904);
                    position += ConstantTable.GetInt32(4900);
                }
                else
                {
                    encoded[position] = (byte)ConstantTable.GetInt32(4912);
                    position += ConstantTable.GetInt32(4908);
                    // The two IntToHex calls take two parts of the byte, chosen by the shift and
                    // the two masks, and write one character each after the marker.
                    encoded[position] = (byte)IntToHex((value >> ConstantTable.GetInt32(4920)) & ConstantTable.GetInt32(4924));
                    position += ConstantTable.GetInt32(4916);
                    encoded[position] = (byte)IntToHex(value & ConstantTable.GetInt32(4932));
                    position += ConstantTable.GetInt32(4928);
                }
            }
            return encoded;
        }

        /// <summary>
        /// A character is judged in three steps. First it is tested against three inclusive ranges.
        /// Next, one specific character takes its own return. Finally, the character's distance
        /// from a base value sends offsets 0, 1, 2, 5 and 6 to one result and a further single
        /// character to another, and everything else falls to the last return.
        /// </summary>
        private static bool IsUrlSafeChar(char ch)
        {
            if ((ch >= ConstantTable.GetInt32(4940) && ch <= ConstantTable.GetInt32(4944))
                || (ch >= ConstantTable.GetInt32(4948) && ch <= ConstantTable.GetInt32(4952))
                || (ch >= ConstantTable.GetInt32(4956) && ch <= ConstantTable.GetInt32(4960)))
            {
                return ConstantTable.GetInt32(4964) != 0;
            }
            if (ch != ConstantTable.GetInt32(4968))
            {
                int distance = ch - ConstantTable.GetInt32(4972);
                if (distance == 0 || distance == 1 || distance == 2 || distance == 5 || distance == 6)
                {
                    return ConstantTable.GetInt32(4976) != 0;
                }
                if (distance != 3 && distance != 4 && ch == ConstantTable.GetInt32(4980))
                {
                    return ConstantTable.GetInt32(4984) != 0;
                }
                return ConstantTable.GetInt32(4988) != 0;
            }
            return ConstantTable.GetInt32(4992) != 0;
        }

        /// <summary>
        /// Maps a small integer to a single character, with one offset for values up to the
        /// threshold and a different offset for values above it.
        /// </summary>
        private static char IntToHex(int value)
        {
            if (value <= ConstantTable.GetInt32(4996))
            {
                return (char)(value + ConstantTable.GetInt32(5000));
            }
            return (char)(value - ConstantTable.GetInt32(5004) + ConstantTable.GetInt32(5008));
        }

        /// <summary>
        /// Checks the arguments before encoding. A null array with count 0 returns null, and a null
        /// array with any other count throws. The offset must lie between the ConstantTable minimum
        /// and bytes.Length, and offset + count must not exceed bytes.Length. With a length of 10,
        /// offset 8 and count 3 give 11, which throws for count.
        /// </summary>
        private static byte[] UrlEncodeToBytes(byte[] bytes, int offset, int count)
        {
            if (bytes == null && count == 0)
            {
                return null;
            }
            if (bytes == null)
            {
                throw new ArgumentNullException(StringTable.Get(12547));
            }
            if (offset < ConstantTable.GetInt32(5012) || offset > bytes.Length)
            {
                throw new ArgumentOutOfRangeException(StringTable.Get(12558));
            }
            if (count < ConstantTable.GetInt32(5016) || offset + count > bytes.Length)
            {
                throw new ArgumentOutOfRangeException(StringTable.Get(12571));
            }
            return UrlEncodeBytes(bytes, offset, count, ConstantTable.GetInt32(5020) != 0);
        }

        /// <summary>
        /// Raised once for each public request call, on the worker thread when runInBackground is
        /// true, and synchronously otherwise.
        /// </summary>
        public event EventHandler<StreamResultEventArgs> Completed;

        private void OnCompleted(StreamResultEventArgs result)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            EventHandler<StreamResultEventArgs> handler = Completed;
            if (handler != null)
            {
                handler(this, result);
            }
        }

        /// <summary>
        /// Raised from CopyResponse on the transfer thread. The total is -1 when the response had
        /// no Content-Length.
        /// </summary>
        public event EventHandler<TransferProgressEventArgs> ProgressChanged;

        private void OnProgressChanged(long received, long total)
        {
            EventHandler<TransferProgressEventArgs> handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, new TransferProgressEventArgs(received, total));
            }
        }

        /// <summary>
        /// Raised only from CopyResponse's cancellation path, after the destination has been
        /// closed. It is not raised when a transfer finishes normally.
        /// </summary>
        public event EventHandler<CompletedEventArgs> Finished;

        private void OnFinished()
        {
            EventHandler<CompletedEventArgs> handler = Finished;
            if (handler != null)
            {
                handler(this, new CompletedEventArgs());
            }
        }

        /// <summary>
        /// Ignores state. The first call in the process always runs an activation request. Later
        /// calls run one only when more hours than the ConstantTable threshold have passed. The
        /// timestamp is set before the request, so a failed request still counts toward the wait.
        /// Because RequestActivation runs inside the static lock, other refresh callers wait for
        /// the whole network call and then see the new timestamp. The pointer RequestActivation
        /// returns is discarded.
        /// </summary>
        private void RefreshInBackground(object state)
        {
            lock (activationLock)
            {
                Logger.Debug(StringTable.Get(12582));
                if (lastActivationCheck.HasValue)
                {
                    TimeSpan sinceLastCheck = DateTime.UtcNow - lastActivationCheck.Value;
                    if (sinceLastCheck.TotalHours > ConstantTable.GetDouble(5028))
                    {
                        lastActivationCheck = DateTime.UtcNow;
                        RequestActivation("", "", "", ConstantTable.GetInt32(5036) != 0, ConstantTable.GetInt32(5040));
                    }
                }
                else
                {
                    lastActivationCheck = DateTime.UtcNow;
                    RequestActivation("", "", "", ConstantTable.GetInt32(5048) != 0, ConstantTable.GetInt32(5052));
                }
                Logger.Debug(StringTable.Get(12655));
            }
        }
    }
}
