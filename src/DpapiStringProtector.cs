/*
 * Converts strings to and from Base64 text sealed with Windows DPAPI for the current user account.
 * Protect and Unprotect pass the same entropy bytes, so a value opens only for the same user with
 * the same entropy.
 */
using System;
using System.Security.Cryptography;
using System.Text;

internal class DpapiStringProtector : IMigratorService
{
    private readonly byte[] _entropyBytes;
    private readonly string _entropy = "Ou6FmqqwOnggnUgWOmlkoprka86M4AwggT9JaowUlNjA9vWE2dPfaWIBbOIvbn4z";

    public DpapiStringProtector()
    {
        // The entropy is ASCII-encoded once here and reused by every call.
        _entropyBytes = Encoding.ASCII.GetBytes(_entropy);
    }

    public string Protect(string plainText)
    {
        var encryptedValue =
            ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), _entropyBytes, DataProtectionScope.CurrentUser);

        return Convert.ToBase64String(encryptedValue);
    }

    public string Unprotect(string value)
    {
        var decryptedValue =
            ProtectedData.Unprotect(Convert.FromBase64String(value), _entropyBytes, DataProtectionScope.CurrentUser);

        // The plain text was UTF-8 encoded in Protect, so it is decoded the same way here.
        return Encoding.UTF8.GetString(decryptedValue);
    }

    public string TryUnprotect(string value)
    {
        try
        {
            return Unprotect(value);
        }
        catch (CryptographicException)
        {
            // Only DPAPI failures give null; malformed Base64 throws FormatException, which still
            // reaches the caller.
            return null;
        }
    }
}
