/*
 * Turns a string into Base64 text and back. Compression GZip-compresses the string's UTF-8 bytes
 * and puts a 4-byte count of those uncompressed bytes in front. DecompressString reads that count
 * to size its output buffer. The two methods only work as a pair, because the prefix is not part
 * of the GZip format.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Alvario.Common.GZip
{
	public static class StringCompressor
	{
		/// <summary>
		/// Compresses the string.
		/// </summary>
		/// <param name="theStringToCompress">The string to compress.</param>
		public static string CompressString(string theStringToCompress)
		{
			byte[] rawString = Encoding.UTF8.GetBytes(theStringToCompress);

			var memoryStream = new MemoryStream();

			// leaveOpen is true so disposing the GZip stream writes its footer without closing
			// memoryStream, which is read afterwards.
			using (var Compresser = new GZipStream(memoryStream, CompressionMode.Compress, true))
			{
				Compresser.Write(rawString, 0, rawString.Length);
			}

			memoryStream.Position = 0;

			var compressedData = new byte[memoryStream.Length];
			memoryStream.Read(compressedData, 0, compressedData.Length);

			var gzipBuffer = new byte[compressedData.Length + 4];
			Buffer.BlockCopy(compressedData, 0, gzipBuffer, 4, compressedData.Length);
			// The first four bytes hold the UTF-8 byte count in the platform's byte order, e.g. 5
			// for "hello".
			Buffer.BlockCopy(BitConverter
			                 .GetBytes(rawString.Length), 0, gzipBuffer, 0, 4);
			return Convert.ToBase64String(gzipBuffer);
		}

		/// <summary>
		/// Decompresses the string.
		/// </summary>
		/// <param name="theCompressedString">The string you want to decompress.</param>
		public static string DecompressString(this string theCompressedString)
		{
			byte[] gzBuffer = Convert.FromBase64String(theCompressedString);
			using (var ms = new MemoryStream())
			{
				// Input that decodes to fewer than four bytes throws here.
				int msgLength = BitConverter.ToInt32(gzBuffer, 0);
				ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

				var buffer = new byte[msgLength];

				ms.Position = 0;
				using (var decompress = new GZipStream(ms, CompressionMode.Decompress))
				{
					int offset = 0, read;
					// Read may return fewer bytes than asked, so it loops until the buffer is full
					// or the stream ends. If the prefix overstates the length, the remaining bytes
					// stay zero and decode as NUL characters.
					while ((read = decompress.Read(buffer, offset, buffer.Length - offset)) > 0)
						offset += read;
				}

				return Encoding.UTF8.GetString(buffer);
			}
		}
	}
}
