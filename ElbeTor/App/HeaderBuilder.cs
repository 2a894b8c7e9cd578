/*
 * Builds a dictionary of request header values from machine identity, a system snapshot and a
 * caller key, all in the HeaderBuilder constructor, in a fixed order. One DeviceProfile is made
 * and shared: its encoded payload fills one header, and SignatureBuilder hashes the same profile's
 * payload bytes together with a slice of the key for another. PayloadBuilder serializes a snapshot
 * of SystemInfo, platform, CPU and video card data for a third, and AppInfoProvider adds a fourth.
 * Callers read the result through Headers once construction has finished.
 */
#region using

using System.Collections.Generic;
using System.Globalization;
using System.Text;

#endregion

namespace App
{
    internal class HeaderBuilder
    {
        /// <summary>
        /// Filled only by the constructor; Headers hands out this same instance, so a caller that
        /// changes it changes it for every other holder of the reference.
        /// </summary>
        private Dictionary<string, string> headers = new Dictionary<string, string>();

        /// <summary>
        /// key is used only by SignatureBuilder, where a slice of it goes into the hashed buffer.
        /// </summary>
        internal HeaderBuilder(string key)
        {
            // Runs on the dictionary before any of the four header values is added.
            SingletonHolder060.Invoke(headers);

            // The one profile, and so the one nonce from CreateNonce, feeds both the payload
            // header and the signature; a second DeviceProfile would call CreateNonce again and
            // the two values could stop agreeing.
            DeviceProfile profile = new DeviceProfile();
            Holder131.Invoke(headers, StringTable.Get(10480), profile.EncodedPayload);

            // The signature is computed from the same device profile
            Holder131.Invoke(headers, StringTable.Get(10507), new SignatureBuilder(key, profile).Value);

            // PayloadBuilder collects and serializes its snapshot inside its constructor, so all
            // the hardware queries happen on this line.
            Holder131.Invoke(headers, StringTable.Get(10532), new PayloadBuilder().EncryptedPayload);

            Holder131.Invoke(headers, StringTable.Get(10553), new AppInfoProvider().Value);
        }

        /// <summary>
        /// Gets the HTTP headers
        /// </summary>
        public Dictionary<string, string> Headers { get { return headers; } }

        #region INNER CLASS

        /// <summary>
        /// Field initializers give table defaults; the constructor then replaces the SID,
        /// fingerprint and nonce, while partnerId keeps its default unless InstanceHolder146
        /// returns a non-null value.
        /// </summary>
        private class DeviceProfile
        {
            /// <summary>
            /// Passed by ref to Holder057 at the start of every payload build.
            /// </summary>
            private byte counter = (byte)ConstantTable.Get(10048);
            private string machineSid = StringTable.Get(26001);
            private string fingerprint = StringTable.Get(26074);
            private string partnerId = StringTable.Get(26147);
            private string nonce = StringTable.Get(26182);

            public DeviceProfile()
            {
                machineSid = MachineIdentity.MachineSid;
                fingerprint = MachineFingerprint.Fingerprint;
                nonce = CreateNonce();
                // InstanceHolder146 is called twice, once for the null test and once for the
                // value.
                if (InstanceHolder146.Invoke(SystemInfo.Instance) != null)
                {
                    partnerId = InstanceHolder146.Invoke(SystemInfo.Instance);
                }
            }

            public string Nonce { get { return nonce; } }

            /// <summary>
            /// Joins counter's text, the SID, fingerprint and partner id (each passed through
            /// ProtectedHolder16 with a table string and string.Empty) and the nonce through
            /// MapperSwatch, sends the result through DecodeHex and ProtectedHolder82, then
            /// PayloadCipher. The steps match PayloadBytes except for the final SingletonHolder149
            /// and UrlEncode wrapping, so both must be changed together.
            /// </summary>
            public string EncodedPayload
            {
                get
                {
                    string text = Holder057.Run(ref counter, StringTable.Get(6435));
                    text = MapperSwatch.Run(text, ProtectedHolder16.Invoke(machineSid, StringTable.Get(412), string.Empty));
                    text = MapperSwatch.Run(text, ProtectedHolder16.Invoke(fingerprint, StringTable.Get(412), string.Empty));
                    text = MapperSwatch.Run(text, ProtectedHolder16.Invoke(partnerId, StringTable.Get(9706), string.Empty));
                    text = MapperSwatch.Run(text, nonce);
                    byte[] data = ProtectedHolder82.Invoke(SharedHolder095.Run(StringTable.Get(25988)), DecodeHex(text));
                    return HttpDownloader.UrlEncode(SingletonHolder149.Run(PayloadCipher.Run(SharedHolder095.Run(StringTable.Get(25988)), SharedHolder128.Run(), data)));
                }
            }

            /// <summary>
            /// Raw cipher output read by SignatureBuilder.Value; it is rebuilt on every read rather
            /// than cached.
            /// </summary>
            public byte[] PayloadBytes
            {
                get
                {
                    string text = Holder057.Run(ref counter, StringTable.Get(6435));
                    text = MapperSwatch.Run(text, ProtectedHolder16.Invoke(machineSid, StringTable.Get(412), string.Empty));
                    text = MapperSwatch.Run(text, ProtectedHolder16.Invoke(fingerprint, StringTable.Get(412), string.Empty));
                    text = MapperSwatch.Run(text, ProtectedHolder16.Invoke(partnerId, StringTable.Get(9706), string.Empty));
                    text = MapperSwatch.Run(text, nonce);
                    byte[] data = ProtectedHolder82.Invoke(SharedHolder095.Run(StringTable.Get(25988)), DecodeHex(text));
                    return PayloadCipher.Run(SharedHolder095.Run(StringTable.Get(25988)), SharedHolder128.Run(), data);
                }
            }

            private string CreateNonce()
            {
                int value = SharedHolder028.Invoke(SingletonHolder095.Run(), ConstantTable.Get(10020), ConstantTable.Get(10024));
                return Holder020.Run(ref value, StringTable.Get(15586));
            }

            /// <summary>
            /// Walks hex in fixed steps, parsing each slice as a number with the table-given
            /// NumberStyles and appending the character made from it. Start index, slice length,
            /// step and end offset all come from ConstantTable, so the slice length and step must
            /// agree or characters are skipped or overlap.
            /// </summary>
            private string DecodeHex(string hex)
            {
                StringBuilder builder = InternalHolder120.Run();
                int index = ConstantTable.Get(10028);
                while (index <= Holder047.Invoke(hex) - ConstantTable.Get(10044))
                {
                    int code = Holder008.Run(InstanceHolder072.Invoke(hex, index, ConstantTable.Get(10032)), (NumberStyles)ConstantTable.Get(10036));
                    InstanceHolder120.Invoke(builder, InternalHolder92.Run(InternalHolder42.Run(code)));
                    index += ConstantTable.Get(10040);
                }
                return InstanceHolder088.Invoke(builder);
            }
        }

        /// <summary>
        /// Produces a signature over the profile's payload bytes followed by bytes of a key slice
        /// chosen by the nonce.
        /// </summary>
        private class SignatureBuilder
        {
            private string key;
            private DeviceProfile profile;

            public SignatureBuilder(string key, DeviceProfile profile)
            {
                this.key = key;
                this.profile = profile;
            }

            /// <summary>
            /// Two nonce characters at fixed positions are parsed by InternalHolder137 into a start
            /// and a length. When start + length exceeds the key's length, key is appended to
            /// source repeatedly so the slice fits; with a 10-character key and required 25, the
            /// ratio 2.5 goes to ProgressSwatch to set the repeat count. An empty key makes that
            /// ratio infinite.
            /// </summary>
            private string DeriveKey()
            {
                char symbol = Holder072.Invoke(profile.Nonce, ConstantTable.Get(10052));
                string first = CharFormatter.Run(ref symbol);
                symbol = Holder072.Invoke(profile.Nonce, ConstantTable.Get(10056));
                string second = CharFormatter.Run(ref symbol);
                int start = InternalHolder137.Run(first, ConstantTable.Get(10060));
                int length = InternalHolder137.Run(second, ConstantTable.Get(10064));
                int required = start + length;
                string source = key;
                if (required > Holder047.Invoke(key))
                {
                    int repeats = (int)ProgressSwatch.Run((double)required / (double)Holder047.Invoke(key));
                    for (int i = ConstantTable.Get(10068); i < repeats; i += ConstantTable.Get(10072))
                    {
                        source = MapperSwatch.Run(source, key);
                    }
                }
                return InstanceHolder072.Invoke(source, start, length);
            }

            /// <summary>
            /// Hashes payload-then-key bytes, formats each hash byte with Holder057 and the same
            /// table format string as the profile's counter, joins the text, converts it with
            /// ProtectedHolder82 and URL-encodes it.
            /// </summary>
            public string Value
            {
                get
                {
                    string derivedKey = DeriveKey();
                    byte[] payload = profile.PayloadBytes;
                    byte[] keyBytes = ProtectedHolder82.Invoke(SharedHolder128.Run(), derivedKey);
                    // Sized for both parts; a 20-byte payload and 8 key bytes give a 28-byte
                    // buffer.
                    byte[] buffer = ByteArrayFactory.CreateArray(ByteArrayLength.GetLength(payload) + ByteArrayLength.GetLength(keyBytes));
                    InternalHolder99.Run(payload, buffer, ByteArrayLength.GetLength(payload));
                    // Copies keyBytes into buffer starting right after the payload, at offset 20
                    // in that example.
                    Holder0082.Run(keyBytes, ConstantTable.Get(10076), buffer, ByteArrayLength.GetLength(payload), ByteArrayLength.GetLength(keyBytes));
                    byte[] hash = Holder0282.Invoke(InstanceHolder083.Run(), buffer);
                    StringBuilder builder = InternalHolder120.Run();
                    int index = ConstantTable.Get(10080);
                    while (index < ByteArrayLength.GetLength(hash))
                    {
                        InstanceHolder120.Invoke(builder, Holder057.Run(ref hash[index], StringTable.Get(6435)));
                        index += ConstantTable.Get(10084);
                    }
                    return HttpDownloader.UrlEncode(SingletonHolder149.Run(ProtectedHolder82.Invoke(SharedHolder128.Run(), InstanceHolder088.Invoke(builder))));
                }
            }
        }

        /// <summary>
        /// EncryptedPayload reuses the JSON made in the constructor, while PayloadJson builds a new
        /// snapshot on each read, so the two can differ if system state changes in between.
        /// </summary>
        internal class PayloadBuilder
        {
            private string snapshotJson;

            public PayloadBuilder()
            {
                SystemSnapshot snapshot = BuildSnapshot();
                snapshotJson = ProgressPalette.Run(snapshot);
            }

            private SystemSnapshot BuildSnapshot()
            {
                SystemSnapshot snapshot = new SystemSnapshot();
                BadgePalette.Invoke(snapshot, StringTable.Get(8845));
                Holder1302.Invoke(snapshot, Holder1442.Invoke(SystemInfo.Instance));
                SnapshotWriter.Invoke(snapshot, EnvironmentReader.Invoke(SharedHolder090.Run()));
                // The platform is read twice, and one of two table strings is chosen by whether
                // its value matches either of two constants.
                if ((int)Holder140.Invoke(PlatformReader.Run()) == ConstantTable.Get(10088) || (int)Holder140.Invoke(PlatformReader.Run()) == ConstantTable.Get(10092))
                {
                    StepperPalette.Invoke(snapshot, StringTable.Get(26187));
                }
                else
                {
                    StepperPalette.Invoke(snapshot, StringTable.Get(26202));
                }

                CpuInfo cpu = new CpuInfo();
                ProtectedHolder39.Invoke(cpu, Holder129.Invoke(SystemInfo.Instance));
                Holder1342.Invoke(cpu, ProtectedHolder36.Invoke(SystemInfo.Instance));
                SingletonHolder032.Invoke(cpu, CpuReader.Invoke(SystemInfo.Instance));
                CpuWriter.Invoke(cpu, InstanceHolder113.Invoke(cpu));
                Holder0882.Invoke(snapshot, cpu);
                InstanceHolder091.Invoke(snapshot, ProtectedHolder52.Invoke(SystemInfo.Instance));

                // After every card first is reset from a constant, so only the first card can
                // receive a different SharedHolder110 value from the rest.
                bool first = (byte)ConstantTable.Get(10096) != 0;
                List<VideoCard>.Enumerator cards = Holder0562.Invoke(VideoCardReader.Invoke(SystemInfo.Instance));
                // The finally block disposes the enumerator even when reading a card throws.
                try
                {
                    while (IconSwatch.Run(ref cards))
                    {
                        VideoCard card = InstanceHolder005.Run(ref cards);
                        GpuInfo gpu = new GpuInfo();
                        SharedHolder055.Invoke(gpu, InstanceHolder111.Invoke(card));
                        SharedHolder009.Invoke(gpu, TablePalette.Invoke(card));
                        SharedHolder110.Invoke(gpu, first ? ConstantTable.Get(10104) : ConstantTable.Get(10100));
                        first = (byte)ConstantTable.Get(10108) != 0;
                        ProtectedHolder98.Invoke(SharedHolder099.Invoke(snapshot), gpu);
                    }
                }
                finally
                {
                    cards.Dispose();
                }
                return snapshot;
            }

            public string EncryptedPayload
            {
                get
                {
                    // Uses SharedHolder043's result as the first argument to ProtectedHolder82,
                    // where the signature uses SharedHolder128's.
                    return HttpDownloader.UrlEncode(SingletonHolder149.Run(ProtectedHolder82.Invoke(SharedHolder043.Run(), snapshotJson)));
                }
            }

            public string PayloadJson
            {
                get
                {
                    // Builds a fresh snapshot rather than reusing snapshotJson, and passes a
                    // table-given Formatting value.
                    return Holder1072.Run(BuildSnapshot(), (Newtonsoft.Json.Formatting)ConstantTable.Get(10112));
                }
            }
        }

        /// <summary>
        /// Its Value returns string.Empty on every read.
        /// </summary>
        private class EmptyValueProvider
        {
            public EmptyValueProvider()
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

        private class AppInfoProvider
        {
            public AppInfoProvider()
            {
            }

            public string Value
            {
                get
                {
                    // Combines a table string with three runtime values through SingletonHolder46
                    // and URL-encodes the result.
                    return HttpDownloader.UrlEncode(SingletonHolder46.Run(StringTable.Get(26215), InternalHolder89.Run(), Holder0482.Run(), SharedHolder076.Run()));
                }
            }
        }

        /// <summary>
        /// The constructor takes its header names from StringTable, so editing these literals does
        /// not change the names in the dictionary.
        /// </summary>
        private struct DmHeaderNames
        {
            public const string IdentifierHeader = @"dm-identifier";
            public const string SignatureHeader = @"dm-signature";
            public const string SysInfoHeader = @"dm-sysinfo";
            public const string AppInfoHeader = @"dm-appinfo";
            public const string PartnerHeader = @"dm-partner";
        }

        #endregion
    }
}
