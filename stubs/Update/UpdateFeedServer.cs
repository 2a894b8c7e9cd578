// Stand-in for the update server of the ElbeTor update check (TormeBex): the RSS update feed, the release
// notes and the installer downloads, on 127.0.0.1. It signs each installer it publishes with its own DSA key
// (DSA-SHA1 over the SHA1 of the file, DER SEQUENCE { r, s }, as the update check verifies it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Stubs.Update
{
    public sealed class UpdateFeedServer : IDisposable
    {
        private static readonly XNamespace Ext = "http://www.feedvendor.example/DTD/MiroTra/RSS20Ext/1.1";

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        private readonly List<XElement> items = new List<XElement>();
        private readonly List<string> requests = new List<string>();
        private readonly DSACryptoServiceProvider key = new DSACryptoServiceProvider(1024);
        private readonly string title;

        public UpdateFeedServer(string title)
        {
            this.title = title;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; private set; }

        public string FeedUrl { get { return BaseUrl + "feed.xml"; } }

        /// <summary>
        /// The status the feed is answered with; 200 serves it.
        /// </summary>
        public int FeedStatus { get; set; } = 200;

        /// <summary>
        /// Path and query of every request, in order.
        /// </summary>
        public string[] Requests
        {
            get { lock (requests) return requests.ToArray(); }
        }

        /// <summary>
        /// The DSA public key that checks the published installers (PEM, SubjectPublicKeyInfo).
        /// </summary>
        public string PublicKeyPem
        {
            get
            {
                var p = key.ExportParameters(false);
                var algorithm = Der(0x30, Der(0x06, new byte[] { 0x2A, 0x86, 0x48, 0xCE, 0x38, 0x04, 0x01 }),
                    Der(0x30, Integer(p.P), Integer(p.Q), Integer(p.G)));
                var info = Der(0x30, algorithm, Der(0x03, new byte[] { 0 }, Integer(p.Y)));
                return "-----BEGIN PUBLIC KEY-----\r\n" + Convert.ToBase64String(info, Base64FormattingOptions.InsertLineBreaks) + "\r\n-----END PUBLIC KEY-----";
            }
        }

        /// <summary>
        /// Adds a release to the feed, with its release notes when given. Returns the feed item.
        /// </summary>
        public XElement Publish(string version, string minSystemVersion = null, string releaseNotesHtml = null)
        {
            var item = new XElement("item",
                new XElement("title", title + " " + version),
                new XElement("link", BaseUrl + "info/" + version),
                new XElement("description", "Release " + version),
                new XElement("pubDate", DateTime.UtcNow.ToString("r")),
                new XElement(Ext + "realVersion", version));
            if (minSystemVersion != null)
                item.Add(new XElement(Ext + "minSystemVersion", minSystemVersion));
            if (releaseNotesHtml != null)
                item.Add(new XElement(Ext + "releaseNotesLink", new XAttribute(XNamespace.Xml + "lang", "en-US"),
                    AddFile("notes/" + version + ".html", Encoding.UTF8.GetBytes(releaseNotesHtml))));
            lock (files)
                items.Add(item);
            return item;
        }

        /// <summary>
        /// Serves content under the path; returns its URL.
        /// </summary>
        public string AddFile(string path, byte[] content)
        {
            lock (files)
                files[path] = content;
            return BaseUrl + path;
        }

        /// <summary>
        /// The signature of an installer, in base64.
        /// </summary>
        public string Sign(byte[] content)
        {
            byte[] signature;
            using (var sha1 = SHA1.Create())
                signature = key.SignData(sha1.ComputeHash(content));
            return Convert.ToBase64String(Der(0x30, Integer(signature.Take(20).ToArray()), Integer(signature.Skip(20).ToArray())));
        }

        public void Dispose()
        {
            listener.Close();
            key.Dispose();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                lock (requests)
                    requests.Add(context.Request.Url.PathAndQuery);
                byte[] body = null;
                int status = 200;
                lock (files)
                {
                    if (path == "feed.xml")
                    {
                        status = FeedStatus;
                        var feed = new XDocument(new XElement("rss", new XAttribute("version", "2.0"), new XAttribute(XNamespace.Xmlns + "dmext", Ext),
                            new XElement("channel", new XElement("title", title), items)));
                        body = Encoding.UTF8.GetBytes(feed.ToString());
                    }
                    else if (!files.TryGetValue(path, out body))
                        status = 404;
                }
                context.Response.StatusCode = status;
                try
                {
                    if (status == 200)
                    {
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    context.Response.Close();
                }
                catch (Exception ex) when (ex is IOException || ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    // The client dropped the connection, e.g. a cancelled download.
                }
            }
        }

        private static byte[] Integer(byte[] value)
        {
            // Positive: a zero byte goes before a value whose top bit is set.
            return (value[0] & 0x80) != 0 ? Der(0x02, new byte[] { 0 }, value) : Der(0x02, value);
        }

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            var content = parts.SelectMany(part => part).ToArray();
            var length = content.Length < 0x80 ? new[] { (byte)content.Length }
                : content.Length < 0x100 ? new byte[] { 0x81, (byte)content.Length }
                : new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
            return new[] { tag }.Concat(length).Concat(content).ToArray();
        }
    }
}
