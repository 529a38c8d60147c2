using System;
using System.Security.Cryptography;
using System.Text;

namespace ManicTime.Client.Win.Migrator.Infrastructure.Database
{
    public static class HashExtensions
    {
        /// <summary>
        /// SHA-512 of the text's UTF-8 bytes, as upper-case hex.
        /// </summary>
        public static string GetSha512HashKey(this string text)
        {
            using (var sha512 = SHA512.Create())
                return BitConverter.ToString(sha512.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty);
        }
    }
}
