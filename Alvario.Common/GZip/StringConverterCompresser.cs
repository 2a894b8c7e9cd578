/*
 * Uses the same length-prefixed GZip-in-Base64 format as StringCompressor, but adds an inner
 * Base64 step. The input is Base64-encoded from its UTF-8 bytes before compression, and the
 * decompressed text is Base64-decoded at the end. The two classes therefore don't read each
 * other's output. StringCompressor would return the inner Base64 text. This class would try to
 * Base64-decode the plain original text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Alvario.Common.GZip
{
	public class StringConverterCompresser
	{
        /// <summary>
        /// Convert a String and Compress string base on a GZip
        /// </summary>
        /// <param name="dataToConvertAndCompress">Specifies the string to convert and compress</param>
        /// <returns>A formatted string after convert and compress</returns>
        public static string ConvertCompressString(string dataToConvertAndCompress)
        {
            // Encoding first grows the text by about a third. For "hi" (2 bytes) this gives "aGk="
            // (4 bytes), so the prefix later records 4, not 2.
            var convertedString = ConvertToBase64Encode(dataToConvertAndCompress);

            var dataString = Encoding.UTF8.GetBytes(convertedString);

            using (var memoryStream = new MemoryStream())
            {
                // leaveOpen keeps memoryStream usable after disposal flushes the GZip footer;
                // without disposing first, the compressed data would be incomplete.
                using (var Compresser = new GZipStream(memoryStream, CompressionMode.Compress, true))
                {
                    Compresser.Write(dataString, 0, dataString.Length);
                }

                // Rewind before copying out; the stream holds only the GZip output, so its Length
                // is the compressed size.
                memoryStream.Position = 0;

                var compressedData = new byte[memoryStream.Length];
                memoryStream.Read(compressedData, 0, compressedData.Length);

                var finalStringByteArray = new byte[compressedData.Length + 4];
                Buffer.BlockCopy(compressedData, 0, finalStringByteArray, 4, compressedData.Length);
                // The prefix counts bytes of the Base64 text, which is what decompression yields
                // before the final decode.
                Buffer.BlockCopy(BitConverter.GetBytes(dataString.Length), 0, finalStringByteArray, 0, 4);
                return Convert.ToBase64String(finalStringByteArray);
            }
        }

        /// <summary>
        /// Decompress a convert string
        /// </summary>
        /// <param name="dataToDeconvertAndDecompress">Specifies the string to deconvert and decompress</param>
        /// <returns>The original string</returns>
        public static string DecompressConvertString(string dataToDeconvertAndDecompress)
        {
            byte[] gzBuffer = Convert.FromBase64String(dataToDeconvertAndDecompress);
            using (var memoryStream = new MemoryStream())
            {
                int msgLength = BitConverter.ToInt32(gzBuffer, 0);
                // Everything after the four-byte prefix is copied into a fresh stream and rewound
                // so GZipStream starts reading at the GZip header.
                memoryStream.Write(gzBuffer, 4, gzBuffer.Length - 4);

                var buffer = new byte[msgLength];

                memoryStream.Position = 0;
                using (var decompress = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    int offset = 0, result;
                    // Loops because one Read can return fewer bytes than requested; it stops when
                    // the buffer is full or the stream ends.
                    while ((result = decompress.Read(buffer, offset, buffer.Length - offset)) > 0)
                        offset += result;
                }

                // The decompressed bytes are the inner Base64 text, so they are decoded twice. The
                // first decode turns UTF-8 into that Base64 string, and the second turns Base64
                // into the original UTF-8 text.
                return ConvertFromBase64Encode(
                    Encoding.UTF8.GetString(buffer));
            }
        }

        private static string ConvertToBase64Encode(string source)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(source));
		}
		
		private static string ConvertFromBase64Encode(string source)
		{
            byte[] convertedByteArray = Convert.FromBase64String(source);
			return Encoding.UTF8.GetString(convertedByteArray);
		}
	}
}
