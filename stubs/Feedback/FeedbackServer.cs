// Stand-in for the feedback server that ElbeTor's FeedbackFramework posts reports to
// (FensaNorFrameworkSettings.FeedbackUrl); that server is not in the repository. It listens on
// 127.0.0.1 at a free port, takes multipart/form-data POSTs, answers 200 and keeps the form fields
// and files of each report so that a test or a run can read them back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Feedback
{
    public class ReceivedReport
    {
        public ReceivedReport()
        {
            Fields = new Dictionary<string, string>();
            Files = new Dictionary<string, byte[]>();
        }

        /// <summary>Form fields by name, their values read as UTF-8.</summary>
        public Dictionary<string, string> Fields { get; private set; }

        /// <summary>Uploaded files by file name.</summary>
        public Dictionary<string, byte[]> Files { get; private set; }
    }

    public class FeedbackServer : IDisposable
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<ReceivedReport> _reports = new List<ReceivedReport>();

        public FeedbackServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/feedback/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public string Url { get; private set; }

        /// <summary>How long the server waits after reading a request before it answers.</summary>
        public TimeSpan AnswerDelay { get; set; }

        /// <summary>Waits up to timeout for the n-th report (counting from 1); null if it does not come.</summary>
        public ReceivedReport WaitForReport(int n, TimeSpan timeout)
        {
            lock (_reports)
            {
                var end = DateTime.UtcNow + timeout;
                while (_reports.Count < n && DateTime.UtcNow < end)
                    Monitor.Wait(_reports, end - DateTime.UtcNow);
                return _reports.Count >= n ? _reports[n - 1] : null;
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ReceivedReport report;
                try
                {
                    report = context.Request.HttpMethod == "POST" ? Parse(context.Request) : null;
                    Thread.Sleep(AnswerDelay);
                    context.Response.StatusCode = report == null ? 400 : 200;
                    context.Response.Close();
                }
                catch (Exception ex) when (ex is IOException || ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    // The client dropped the connection; the report is not kept.
                    continue;
                }
                if (report == null)
                    continue;
                lock (_reports)
                {
                    _reports.Add(report);
                    Monitor.PulseAll(_reports);
                }
            }
        }

        /// <summary>Splits a multipart/form-data body into its fields and files; null when it is none.</summary>
        private static ReceivedReport Parse(HttpListenerRequest request)
        {
            var contentType = request.ContentType ?? string.Empty;
            var marker = "boundary=";
            var at = contentType.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            if (!contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) || at < 0)
                return null;
            var boundary = "--" + contentType.Substring(at + marker.Length).Trim('"');

            string body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = Latin1.GetString(buffer.ToArray());
            }

            var report = new ReceivedReport();
            foreach (var part in body.Split(new[] { boundary }, StringSplitOptions.None).Skip(1))
            {
                if (part.StartsWith("--"))
                    break;
                var text = part.StartsWith("\r\n") ? part.Substring(2) : part;
                var headerEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0)
                    return null;
                var headers = text.Substring(0, headerEnd);
                var content = text.Substring(headerEnd + 4);
                if (content.EndsWith("\r\n"))
                    content = content.Substring(0, content.Length - 2);
                var bytes = Latin1.GetBytes(content);
                var fileName = HeaderParameter(headers, "filename");
                if (fileName != null)
                    report.Files[fileName] = bytes;
                else
                    report.Fields[HeaderParameter(headers, "name") ?? string.Empty] = Encoding.UTF8.GetString(bytes);
            }

            return report;
        }

        private static string HeaderParameter(string headers, string name)
        {
            var marker = " " + name + "=\"";
            var at = headers.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            if (at < 0)
                return null;
            var start = at + marker.Length;
            return headers.Substring(start, headers.IndexOf('"', start) - start);
        }
    }
}
