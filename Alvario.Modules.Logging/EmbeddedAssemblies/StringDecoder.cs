/*
 * Loads the module's constant strings from one embedded resource and hands them out by byte
 * offset. StringDecoder's static constructor passes the resource stream to StreamDecoder, which
 * reads a four-byte header and then, as its flag byte asks, DES-decrypts and inflates the rest
 * into one byte array. DecodeString reads a length-prefixed UTF-16 string from that array, so
 * every offset a caller passes must point at a length prefix. StreamDecoder reuses two static
 * MemoryStreams for every decode, and DecryptStream holds a lock while it uses them.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace EmbeddedAssemblies
{
    using System;
    using System.Reflection;

    internal class StringDecoder
    {
        /// <summary>
        /// The whole decoded string blob, filled once by the static constructor and only read after
        /// that.
        /// </summary>
        internal static readonly byte[] StringData;

        static StringDecoder() { if (StringData == null)
            {
                // Base64 text for the manifest resource name, turned into bytes and then read as
                // UTF-8.
                var t = "c21sZyQ=";
                var b = System.Convert.FromBase64String(t);
                t = Encoding.UTF8.GetString(b, 0, b.Length);
                
                var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(t);
                // The runtime runs this once, before the first DecodeString call.
                StringData = StreamDecoder.ReadResourceSafe(97, stream);
            }
        }

        /// <summary>
        /// The byte length sits in a variable-width prefix. High bit clear means one byte (0 to
        /// 127), high bits 10 mean two bytes (14 bits), and high bits 11 mean four bytes (30 bits).
        /// For example, 0x81 0x04 gives (0x01 &lt;&lt; 8) | 0x04 = 260 bytes, which decode to 130
        /// characters.
        /// </summary>
        internal static string DecodeString(int offset)
        {
            int length = 0;
            if ((StringData[offset] & 0x80) == 0)
            {
                length = StringData[offset];
                offset++;
            }
            else if ((StringData[offset] & 0x40) == 0)
            {
                length = (StringData[offset] & ~0x80) << 8;
                length |= StringData[offset + 1];
                offset += 2;
            }
            else
            {
                length = ((StringData[offset] & ~0xC0) << 24);
                length |= StringData[offset + 1] << 16;
                length |= StringData[offset + 2] << 8;
                length |= StringData[offset + 3];
                offset += 4;
            }

            // A zero length returns string.Empty and reads nothing past the prefix.
            if (length < 1)
                return string.Empty;

            // Interning makes every call for the same offset return one shared instance.
            return string.Intern(System.Text.Encoding.Unicode.GetString(StringData, offset, length));
        }
    }
}


namespace EmbeddedAssemblies
{
    using System;
    using System.Security.Cryptography;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Globalization;
    using System.Threading;
    using System.Text;

    /// <summary>
    /// Turns a resource stream into plain bytes, using static buffers that are rewound for each
    /// call rather than recreated.
    /// </summary>
    internal class StreamDecoder
    {
        private static readonly Object SyncRoot;
        private static readonly int DecryptCapacity;
        private static readonly int InflateCapacity;

        static MemoryStream DecryptBuffer;
        static MemoryStream InflateBuffer;

        static StreamDecoder() { DecryptBuffer = null;
            InflateBuffer = null;
            DecryptCapacity = int.MaxValue;
            InflateCapacity = int.MinValue;
            DecryptBuffer = new MemoryStream(0);
            InflateBuffer = new MemoryStream(0);
            SyncRoot = new object();
        }

        /// <summary>
        /// Gives the 8 token bytes from the assembly's full name. It returns null when there is no
        /// token, when the token is written as null, or when parsing throws.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly) { try { string fullName = assembly.FullName;

                int tokenStart = fullName.IndexOf("PublicKeyToken=");
                                if (tokenStart < 0)
                    tokenStart = fullName.IndexOf("publickeytoken=");
                if (tokenStart < 0) { return null; }
                // 15 is the length of "PublicKeyToken=", so the index now points at the first hex
                // digit.
                tokenStart += 15;
                                if (fullName[tokenStart] == 'n' || fullName[tokenStart] == 'N')
                    return null;
                                // 16 hex digits give 8 bytes, and a shorter remainder makes
                                // Substring throw, which ends in null.
                                string hexStr = fullName.Substring(tokenStart, 16);
                long value = Int64.Parse(hexStr, NumberStyles.HexNumber);
                byte[] token = BitConverter.GetBytes(value);
                // BitConverter uses host byte order, so on a little-endian host reversing restores
                // the order in which the digits were written.
                Array.Reverse(token);
                return token; } catch { }
            return null;
        }

        /// <summary>
        /// The lock covers the whole decode because ReadResourceData writes into the shared static
        /// buffers.
        /// </summary>
        internal static byte[] DecryptStream(Stream stream) { byte[] result;
            object lockObject;
            Monitor.Enter(lockObject = SyncRoot); try { result = ReadResourceData(0x61,stream); } finally { Monitor.Exit(lockObject); } return result; }

        /// <summary>
        /// If HostProtectionException escapes the locked call, the data is read again without the
        /// lock.
        /// </summary>
        internal static byte[] ReadResourceSafe(long tag, Stream stream) { try { return DecryptStream(stream); } catch (System.Security.HostProtectionException) { return ReadResourceData(0x61,stream); } }

        internal static byte[] ReadResourceData(long tag, Stream stream) {
            Stream source = stream;
            MemoryStream result = null;

                // The complemented first byte holds the flags: 2 means DES-encrypted and 8 means
                // deflated. The next three bytes are skipped.
                ushort mode = (ushort)stream.ReadByte();
                mode = (ushort)~mode;

                for (int i = 1; i < 4; i++)
                {
                    stream.ReadByte();
                }

                if ((mode & 2) != 0)
                {
                    DESCryptoServiceProvider descsp = new DESCryptoServiceProvider();
                    byte[] iv = new byte[8];
                    // An 8-byte IV and then an 8-byte key follow the header, and the ciphertext
                    // runs to the end of the stream.
                    stream.Read(iv, 0, 8);
                    
                    descsp.IV = iv;
                    byte[] key = new byte[8];
                    stream.Read(key, 0, 8);
                    bool nulls = true;
                    foreach (byte keyByte in key)
                    {
                        if (keyByte != 0)
                        {
                            nulls = false;
                            break;
                        }
                    }
                    // An all-zero key read from the stream is replaced by this assembly's public
                    // key token.
                    if (nulls)
                    {
                        key = StreamDecoder.GetPublicKeyToken(System.Reflection.Assembly.GetExecutingAssembly());             
                    }
                    descsp.Key = key;
               

                    if (DecryptBuffer == null)
                    {
                        if (DecryptCapacity == int.MaxValue)
                        {
                            DecryptBuffer.Capacity = (int)stream.Length;
                        }
                        else
                        {
                            DecryptBuffer.Capacity = DecryptCapacity;
                        }
                    }
                    DecryptBuffer.Position = 0;

                    ICryptoTransform transform = descsp.CreateDecryptor();
                    int blocksize = transform.InputBlockSize;
                    int outBlocksize = transform.OutputBlockSize;
                    byte[] tempOut = new byte[transform.OutputBlockSize];
                    byte[] tempIn = new byte[transform.InputBlockSize];
                    // With 8-byte blocks and a 44-byte stream, the ciphertext starts at 20. The
                    // blocks at 20 and 28 go through TransformBlock, then at 36 the test 44 < 44
                    // fails, so the last full block reaches TransformFinalBlock.
                    int pos = (int)stream.Position;
                    int counter;
                    // Only decrypt in full blocks since TransformFinalBlock won't do padding for us
                    while (pos + blocksize < stream.Length)
                    {
                        stream.Read(tempIn, 0, blocksize);
                        counter = transform.TransformBlock(tempIn, 0, blocksize, tempOut, 0);
                        DecryptBuffer.Write(tempOut, 0, counter);
                        pos += blocksize;
                    }
                    // Last block needs to be decrypted
                    stream.Read(tempIn, 0, (int)(stream.Length - pos));
                    byte[] last =transform.TransformFinalBlock(tempIn, 0, (int)(stream.Length - pos));
                    DecryptBuffer.Write(last, 0, last.Length);

                    // Inflation, if flagged, then reads the decrypted bytes instead of the raw
                    // stream.
                    source = DecryptBuffer;
                    source.Position = 0;
                   result = DecryptBuffer;
                }

                if ((mode & 8) != 0)
                {
                    if (InflateBuffer == null)
                    {
                        if (InflateCapacity == int.MinValue)
                        {
                            InflateBuffer.Capacity = (int)source.Length * 2;
                        }
                        else
                        {
                            InflateBuffer.Capacity = InflateCapacity;
                        }
                    }
                    InflateBuffer.Position = 0;
                    DeflateStream inflater = new DeflateStream(source, CompressionMode.Decompress);
                    
                    int chunk = 1000;
                    int read;
                    byte[] data = new byte[chunk];
                    do
                    {
                        read = inflater.Read(data, 0, chunk);
                        if (read > 0)
                        {
                            InflateBuffer.Write(data, 0, read);
                        }
                    }
                    while (read >= chunk);

                    
                    result = InflateBuffer;
                } 

                if (result != null)
                {
                    return result.ToArray();
                }

                // Reached only when neither flag is set: the bytes after the header are returned
                // unchanged.
                byte[] remaining = new byte[stream.Length - stream.Position];
                stream.Read(remaining, 0, remaining.Length);

                return remaining;
           
        }
    }
}
