using System;
using System.Linq;
using System.Security.Cryptography;

/// <summary>
/// Both methods build the same key and IV, so values only round-trip while the two stay identical.
/// </summary>
internal static class TripleDesStringCipher
{
    internal static string EncryptTripleDes(string plain)
    {
        using var tripleDesCryptoServiceProvider = new TripleDESCryptoServiceProvider();

        var key = "sWCzhBSia5gxyx0qN6HFkT5xfaWn7nzY".Select(x => (byte)x).Take(24).ToArray();
        var IV = "dPwY6Hv9".Select(x => (byte)x).ToArray();

        using var cryptoTransform = tripleDesCryptoServiceProvider.CreateEncryptor(key, IV);

        // The input must be Base64; the result is the cipher bytes as Base64.
        var plainBytes = Convert.FromBase64String(plain);

        var transformedBytes = cryptoTransform.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

        return Convert.ToBase64String(transformedBytes);
    }

    internal static string DecryptTripleDes(string coded)
    {
        using var tripleDesCryptoServiceProvider = new TripleDESCryptoServiceProvider();

        var key = "sWCzhBSia5gxyx0qN6HFkT5xfaWn7nzY".Select(x => (byte)x).Take(24).ToArray();
        var IV = "dPwY6Hv9".Select(x => (byte)x).ToArray();

        using var cryptoTransform = tripleDesCryptoServiceProvider.CreateDecryptor(key, IV);

        // Decryption reverses that step: it reads the cipher bytes from the Base64 text and returns
        // the plain bytes as Base64.
        var codedBytes = Convert.FromBase64String(coded);

        var decodedBytes = cryptoTransform.TransformFinalBlock(codedBytes, 0, codedBytes.Length);

        return Convert.ToBase64String(decodedBytes);
    }
}
