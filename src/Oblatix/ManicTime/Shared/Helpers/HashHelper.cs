using System;
using System.Security.Cryptography;
using System.Text;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class HashHelper
    {
        /// <summary>
        /// SHA-1 of the text's UTF-8 bytes, as upper-case hex.
        /// </summary>
        public static string GetStringSha1Hash(string text)
        {
            using (var sha1 = SHA1.Create())
                return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty);
        }
    }
}
