// Stand-in for the vendor's licence (activation) server, which is not in the repository.
// A small HttpListener on 127.0.0.1 that reads the request the way DataHelper builds it and
// refuses every activation, validation and deactivation, in the signed and encrypted reply format
// that DataHelper parses. It signs with its own RSA key pair: point AllaRoSettings.PublicRSAKey
// at PublicKeyPem and AllaRoSettings.ActivationURL at Url.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using ElbeTor.DalriTor.API;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Licence
{
    public sealed class LicenceServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);

        public LicenceServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/activate/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; private set; }

        /// <summary>The key of the last request it could decode, null before.</summary>
        public string LastKey { get; private set; }

        /// <summary>Public half of the signing key, as "BEGIN PUBLIC KEY" PEM.</summary>
        public string PublicKeyPem
        {
            get
            {
                var p = rsa.ExportParameters(false);
                var key = Der(0x30, Der(0x02, Unsigned(p.Modulus)), Der(0x02, Unsigned(p.Exponent)));
                var algorithm = Der(0x30, Der(0x06, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 }), Der(0x05));
                var spki = Der(0x30, algorithm, Der(0x03, new byte[] { 0 }, key));
                return "-----BEGIN PUBLIC KEY-----\r\n" + Convert.ToBase64String(spki, Base64FormattingOptions.InsertLineBreaks) + "\r\n-----END PUBLIC KEY-----";
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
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
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var reply = Encoding.UTF8.GetBytes(Refuse(HttpUtility.ParseQueryString(body)));
                context.Response.ContentType = "text/plain";
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Decodes the request (keyword: RSA-OAEP, data: AES-256-CBC keyed by the keyword) and
        /// answers with a refusal: a wrong activation number for an activation, a deactivated
        /// licence for a validation or deactivation (it holds no active licence), a server
        /// validation error when it cannot read the request.
        /// </summary>
        private string Refuse(NameValueCollection form)
        {
            var error = ServerErrorTypes.ValidationErrorOnServer;
            try
            {
                var keyword = rsa.Decrypt(Convert.FromBase64String(form["keyword"]), true);
                var request = JObject.Parse(Encoding.UTF8.GetString(Aes(Convert.FromBase64String(form["data"]), keyword, false)));
                LastKey = (string)request["key"];
                error = (int?)request["action"] > 0 ? ServerErrorTypes.LicenseWasDeactivated : ServerErrorTypes.WrongActivationNumber;
            }
            catch (Exception)
            {
            }
            var json = JsonConvert.SerializeObject(new
            {
                error_code = (int)error,
                error_info = new { title = error.ToString(), message = "Activation refused: " + error, language = form["locales"] }
            });
            var payload = Aes(Encoding.UTF8.GetBytes(json), SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(form["bundle_id"] ?? "")), true);
            var signature = rsa.SignData(payload, new SHA1CryptoServiceProvider());
            var frame = new MemoryStream();
            frame.Write(new byte[] { 0, 1, 2, 3 }, 0, 4);
            foreach (var part in new[] { payload, signature })
            {
                var length = BitConverter.GetBytes(part.Length);
                Array.Reverse(length);
                frame.Write(length, 0, 4);
                frame.Write(part, 0, part.Length);
            }
            return Convert.ToBase64String(frame.ToArray());
        }

        private static byte[] Aes(byte[] data, byte[] key, bool encrypt)
        {
            using (var aes = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, Key = key, IV = new byte[16] })
            using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                return transform.TransformFinalBlock(data, 0, data.Length);
        }

        private static byte[] Unsigned(byte[] value)
        {
            if (value[0] < 0x80)
                return value;
            var padded = new byte[value.Length + 1];
            Array.Copy(value, 0, padded, 1, value.Length);
            return padded;
        }

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            var content = new MemoryStream();
            foreach (var part in parts)
                content.Write(part, 0, part.Length);
            var result = new MemoryStream();
            result.WriteByte(tag);
            long length = content.Length;
            if (length < 0x80)
                result.WriteByte((byte)length);
            else
            {
                result.WriteByte(0x82);
                result.WriteByte((byte)(length >> 8));
                result.WriteByte((byte)length);
            }
            content.WriteTo(result);
            return result.ToArray();
        }
    }
}
