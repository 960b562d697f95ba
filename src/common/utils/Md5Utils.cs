using System.Security.Cryptography;
using System.Text;

namespace BririRia.common.utils
{
    public static class Md5Utils
    {
        /// <summary>
        /// MD5 of the UTF-8 text as 32 lower-case hex digits.
        /// </summary>
        public static string Md5Encrypt(string text)
        {
            using (var md5 = MD5.Create())
            {
                // Null is hashed as the empty string instead of throwing.
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
                var builder = new StringBuilder();
                foreach (var b in hash)
                {
                    // x2 pads every byte to two digits, which keeps the result at a fixed length.
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
