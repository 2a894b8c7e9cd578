using System.IO;
using System.Text;

namespace ElbeTor.VelvoDor.WinInterop
{
    /// <summary>
    /// Converts between streams, byte arrays and strings for the cryptors and the request builders.
    /// </summary>
    internal static class StreamHelper
    {
        public static byte[] ConvertToArray(Stream stream, bool close)
        {
            try
            {
                if (stream.CanSeek)
                    stream.Position = 0;
                using (var buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    return buffer.ToArray();
                }
            }
            finally
            {
                if (close)
                    stream.Close();
            }
        }

        public static MemoryStream ConvertToMemoryStream(byte[] data)
        {
            return new MemoryStream(data);
        }

        /// <summary>
        /// A null encoding means UTF-8.
        /// </summary>
        public static MemoryStream ConvertToMemoryStream(string text, Encoding encoding = null)
        {
            return new MemoryStream((encoding ?? Encoding.UTF8).GetBytes(text));
        }

        /// <summary>
        /// The index of the first occurrence of sequence in data, or -1.
        /// </summary>
        public static int FindIndexOfSequence(byte[] data, byte[] sequence)
        {
            for (int i = 0; i + sequence.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < sequence.Length && data[i + j] == sequence[j])
                    j++;
                if (j == sequence.Length)
                    return i;
            }
            return -1;
        }
    }
}
