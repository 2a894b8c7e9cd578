using System.Security.Cryptography;
using System.Text;

namespace Common.WinInterop.Cryptography
{
    public static class HashesEvaluator
    {
        /// <summary>
        /// The MD5 of the text as lower-case hex; a null encoding means UTF-8.
        /// </summary>
        public static string GetMD5HashString(string text, Encoding encoding)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash((encoding ?? Encoding.UTF8).GetBytes(text ?? string.Empty));
                var builder = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    builder.Append(b.ToString("x2"));
                return builder.ToString();
            }
        }
    }
}
