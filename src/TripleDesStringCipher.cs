using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Both methods build the same key and IV, so values only round-trip while the two stay identical.
/// </summary>
internal static class TripleDesStringCipher
{
    internal static string EncryptTripleDes(string plain)
    {
        var tripleDesCryptoServiceProvider = new TripleDESCryptoServiceProvider();

        var key = "sWCzhBSia5gxyx0qN6HFkT5xfaWn7nzY".Select(x => (byte)x).ToArray();
        var IV = "dPwY6Hv9".Select(x => (byte)x).ToArray();

        var cryptoTransform = tripleDesCryptoServiceProvider.CreateEncryptor(key, IV);

        // The input must be Base64; the result is raw cipher bytes read back as UTF-8 text.
        var plainBytes = Convert.FromBase64String(plain);

        var transformedBytes = cryptoTransform.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

        return Encoding.UTF8.GetString(transformedBytes);
    }

    internal static string DecryptTripleDes(string coded)
    {
        var tripleDesCryptoServiceProvider = new TripleDESCryptoServiceProvider();

        var key = "sWCzhBSia5gxyx0qN6HFkT5xfaWn7nzY".Select(x => (byte)x).ToArray();
        var IV = "dPwY6Hv9".Select(x => (byte)x).ToArray();

        var cryptoTransform = tripleDesCryptoServiceProvider.CreateDecryptor(key, IV);

        // Decryption reverses that step by taking the UTF-8 bytes of the coded text, then returns
        // the plain bytes as Base64.
        var codedBytes = Encoding.UTF8.GetBytes(coded);

        var decodedBytes = cryptoTransform.TransformFinalBlock(codedBytes, 0, codedBytes.Length);

        return Convert.ToBase64String(decodedBytes);
    }
}
