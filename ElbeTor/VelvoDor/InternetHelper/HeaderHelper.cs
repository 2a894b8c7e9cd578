/*
 * Builds a dictionary of four header values that identify and describe the machine and
 * application. The constructor makes one DMIdentifier, which draws a fresh random salt. It passes
 * that same instance to DMSignature, so the dm-identifier and dm-signature values are computed
 * from the same identity bytes and salt. DMSysInfo serializes a SystemInfoHelper filled from the
 * cached SystemInfoData to JSON. DMAppInfo joins application settings with '|'. Every value is
 * URL-encoded, and all but dm-appinfo are Base64 first, so each is built fresh per HeaderHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ElbeTor.VelvoDor.SystemInfo;
using System.Security.Cryptography;

namespace ElbeTor.VelvoDor.InternetHelper
{
    /// <summary>
    /// Http Header
    /// </summary>
    class HeaderHelper
    {
        /// <summary>
        /// Exposes the live dictionary rather than a copy, so changes made by callers show up in
        /// later reads.
        /// </summary>
        public Dictionary<string, string> Headers
        {
            get { return this.headers; }

        }

        Dictionary<string, string> headers = new Dictionary<string, string>();

        internal HeaderHelper(string data)
        {
            headers.Clear();
            // The identifier must be created once and shared: a second DMIdentifier would draw a
            // different salt, and the signature would no longer match the identifier header.
            DMIdentifier dmIdentifier = new DMIdentifier();
            headers.Add(HeaderVariableNames.DMIdentifier, dmIdentifier.Value);
            headers.Add(HeaderVariableNames.DMSignature, new DMSignature(data, dmIdentifier).Value);
            headers.Add(HeaderVariableNames.DMSysInfo, new DMSysInfo().Value);
            headers.Add(HeaderVariableNames.DMAppinfo, new DMAppInfo().Value);
        }

        /// <summary>
        /// Packs a protocol version, SID, UDID, MAC address and one-byte salt into a hex string,
        /// then turns it into bytes. Value gives the bytes as URL-encoded Base64; RawValue gives
        /// the bytes themselves.
        /// </summary>
        class DMIdentifier
        {
            /// <summary>
            /// Written first as two lowercase hex digits, so version 1 becomes "01".
            /// </summary>
            private byte protocolVersion = 1;
            private string SID = "A42C9C51-B60B-4F38-99C8-A8D2DAAE3EDA";
            private string UDID = "679AA2A5-3F6F-BBBB-B49E-3AE5F21FFFFF";
            /// <summary>
            /// Mac地址
            /// </summary>
            private string MACAddress = "00:00:00:00:00:00";
            /// <summary>
            /// Replaced in the constructor by RandomSalt, so each instance carries its own two hex
            /// digit salt.
            /// </summary>
            private string md5RandomSalt = "38";


            public DMIdentifier()
            {
                this.SID = SIDHelper.Value;
                this.UDID = UUIDHelper.Value;
                this.md5RandomSalt = this.RandomSalt();
                // Without a known MAC address, the field keeps its initial value and still
                // contributes twelve hex digits once the colons are removed.
                if (SystemInfoData.Current.MacAddress != null)
                {
                    this.MACAddress = SystemInfoData.Current.MacAddress;
                }

            }

            /// <summary>
            /// DMSignature reads the two hex digits of this salt as the start offset and length of
            /// its sample of the request data.
            /// </summary>
            public string MD5RandomSalt
            {
                get
                {
                    return this.md5RandomSalt;
                }
            }

            public string Value
            {
                get
                {
                    // The parts must all be hex, because HexString2Ascii parses them two digits at
                    // a time and throws FormatException on anything else. For example, a 32-digit
                    // UDID from UUIDHelper becomes 16 bytes.
                    string text = this.protocolVersion.ToString("x2");
                    text += this.SID.Replace("-", string.Empty);
                    text += this.UDID.Replace("-", string.Empty);
                    text += this.MACAddress.Replace(":", string.Empty);
                    text += this.md5RandomSalt;
                    byte[] bytes = Encoding.GetEncoding("Latin1").GetBytes(HexString2Ascii(text));
                    // Latin-1 maps each char code 0–255 to one byte, and this conversion
                    // re-encodes those bytes as UTF-8. Codes below 0x80 stay one byte, and higher
                    // ones become two: a hex pair "C3" ends up as bytes C3 83.
                    byte[] utf8Bytes = Encoding.Convert(Encoding.GetEncoding("Latin1"), Encoding.UTF8, bytes);
                    var b64 = Convert.ToBase64String(utf8Bytes);
                    return InternetHelper.UrlEncode(b64);
                }
            }

            /// <summary>
            /// Gives the same bytes as Value before Base64 and URL encoding; DMSignature hashes
            /// these bytes.
            /// </summary>
            public byte[] RawValue
            {
                get
                {
                    string text = this.protocolVersion.ToString("x2");
                    text += this.SID.Replace("-", string.Empty);
                    text += this.UDID.Replace("-", string.Empty);
                    text += this.MACAddress.Replace(":", string.Empty);
                    text += this.md5RandomSalt;
                    byte[] bytes = Encoding.GetEncoding("Latin1").GetBytes(HexString2Ascii(text));
                    return Encoding.Convert(Encoding.GetEncoding("Latin1"), Encoding.UTF8, bytes);
                }
            }

            private string RandomSalt()
            {
                var randomBytes = new byte[1];
                using (var rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(randomBytes);
                }
                // The modulo maps 0–255 onto 0–254, and the result is formatted as two uppercase
                // hex digits, so a byte of 58 yields "3A".
                return (randomBytes[0] % 255).ToString("X2");
            }

            private string HexString2Ascii(string hexString)
            {
                var sb = new StringBuilder();
                // Reads whole pairs only, so an odd trailing digit is dropped; "01AB" yields the
                // chars 0x01 and 0xAB.
                for (int i = 0; i <= hexString.Length - 2; i += 2)
                {
                    int code = int.Parse(hexString.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                    sb.Append(Convert.ToString(Convert.ToChar(code)));
                }
                return sb.ToString();
            }
        }

        class DMSignature
        {
            string data;
            DMIdentifier dmIdentifier;
            public DMSignature(string data, DMIdentifier dmIdentifier)
            {
                this.data = data;
                this.dmIdentifier = dmIdentifier;
            }

            /// <summary>
            /// Picks a substring of the data using the salt digits. With salt "3A", the start is 3
            /// and the length is 10. If the data is too short, it is concatenated with itself: for
            /// "abcde", end 13 gives ceil(13/5)=3 extra copies (20 chars), and the result is
            /// "deabcdeabc".
            /// </summary>
            private string GetSaltData()
            {
                int start = Convert.ToInt32(this.dmIdentifier.MD5RandomSalt[0].ToString(), 16);
                int length = Convert.ToInt32(this.dmIdentifier.MD5RandomSalt[1].ToString(), 16);
                int end = start + length;
                string repeated = this.data;
                if (end > this.data.Length)
                {
                    int repeats = (int)Math.Ceiling((double)end / (double)this.data.Length);
                    for (int i = 0; i < repeats; i++)
                    {
                        repeated += this.data;
                    }
                }
                return repeated.Substring(start, length);
            }

            /// <summary>
            /// Hashes RawValue followed by the UTF-8 salt sample with MD5 and writes the 16-byte
            /// hash as 32 lowercase hex chars. It then Base64-encodes the ASCII of those chars,
            /// giving 44 chars, and URL-encodes the result.
            /// </summary>
            public string Value
            {
                get
                {
                    string saltData = this.GetSaltData();
                    byte[] rawValue = this.dmIdentifier.RawValue;
                    byte[] bytes = Encoding.UTF8.GetBytes(saltData);
                    byte[] signedBytes = new byte[rawValue.Length + bytes.Length];
                    Array.Copy(rawValue, signedBytes, rawValue.Length);
                    Array.Copy(bytes, 0, signedBytes, rawValue.Length, bytes.Length);
                    var md5Provider = MD5.Create();
                    byte[] hash = md5Provider.ComputeHash(signedBytes);
                    StringBuilder s = new StringBuilder();
                    for (int i = 0; i < hash.Length; i++)
                    {
                        s.Append(hash[i].ToString("x2"));
                    }
                    var b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(s.ToString()));
                    return InternetHelper.UrlEncode(b64);
                }
            }
        }

        /// <summary>
        /// Captures the system description as compact JSON once, at construction. Value encodes
        /// that snapshot, while Json builds a new indented snapshot on each read.
        /// </summary>
        internal class DMSysInfo
        {
            private string json;

            public DMSysInfo()
            {
                SystemInfoHelper sh = LoadSystemInfo();

                json = Newtonsoft.Json.JsonConvert.SerializeObject(sh);
            }

            private SystemInfoHelper LoadSystemInfo()
            {
                SystemInfoHelper sh = new SystemInfoHelper();

                sh.os_family = "Windows";
                sh.os_version = SystemInfoData.Current.OsVersion;

                sh.os_locale = System.Globalization.CultureInfo.CurrentUICulture.Name;

                // A missing or unknown battery status counts as a desktop; any other charge status
                // counts as a laptop.
                if (System.Windows.Forms.SystemInformation.PowerStatus.BatteryChargeStatus
                    == System.Windows.Forms.BatteryChargeStatus.NoSystemBattery
                    || System.Windows.Forms.SystemInformation.PowerStatus.BatteryChargeStatus == System.Windows.Forms.BatteryChargeStatus.Unknown)
                {
                    sh.device = "Desktop";
                }
                else
                {
                    sh.device = "Laptop";
                }

                cpuInfo cpu = new cpuInfo();
                cpu.type = SystemInfoData.Current.CpuType;
                cpu.frequency = SystemInfoData.Current.CpuSpeed;
                cpu.core_count = SystemInfoData.Current.CpuCount;
                cpu.thread_count = cpu.thread_count;
                sh.cpu = cpu;

                sh.ram = SystemInfoData.Current.RamSize;

                // The first video card listed is marked in_use = 1 and every later one 0.
                bool iuse = false;
                foreach (VideoCard vc in SystemInfoData.Current.VideoCards)
                {
                    gpuInfo gpu = new gpuInfo();
                    gpu.model = vc.VideoCardName;
                    gpu.vram = vc.VideoMemorySize;
                    gpu.in_use = iuse ? 0 : 1;
                    iuse = true;
                    sh.gpu.Add(gpu);
                }

                return sh;
            }

            public string Value
            {
                get
                {
                    // Encoding.ASCII replaces any non-ASCII char in the JSON, for example in a GPU
                    // name, with '?' before Base64.
                    return InternetHelper.UrlEncode(Convert.ToBase64String(Encoding.ASCII.GetBytes(json)));
                }
            }

            public string Json
            {
                get
                {
                    return Newtonsoft.Json.JsonConvert.SerializeObject(LoadSystemInfo(), Newtonsoft.Json.Formatting.Indented);
                }
            }

        }

        class DMPartner
        {
            public DMPartner()
            {
            }

            public string Value
            {
                get
                {
                    return string.Empty;
                }
            }
        }
        
        class DMAppInfo
        {
            public string Value
            {
                get
                {
                    // Not Base64: the three settings are joined with '|' and only URL-encoded.
                    string data = string.Format("{0}|{1}|{2}",
                        AllaRo.AllaRoSettings.ApplicationBundleId,
                        AllaRo.AllaRoSettings.ApplicationVersion,
                        AllaRo.AllaRoSettings.Localization);
                    return InternetHelper.UrlEncode(data);
                }
            }
        }

        /// <summary>
        /// Header names used as dictionary keys; the constructor adds each of its four keys once,
        /// since Add throws on a duplicate.
        /// </summary>
        struct HeaderVariableNames
        {
            public const string DMIdentifier = "dm-identifier";
            public const string DMSignature = "dm-signature";
            public const string DMSysInfo = "dm-sysinfo";
            public const string DMAppinfo = "dm-appinfo";
            public const string DMPartner = "dm-partner";
        }
    }
}
