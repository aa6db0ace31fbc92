using System;
using System.Security.Cryptography;
using System.Text;
using Zenralix.Interfaces.Components.Services.Crypto;

namespace Zenralix.Implementations.Components.Services.Crypto.Standard;

/// <summary>
/// AES-GCM over UTF-8 text. The encrypted form is base64 of the cipher text followed by the
/// 16-byte authentication tag. The key is 16, 24 or 32 bytes and the IV (nonce) 12 bytes; a value
/// that was changed, or a wrong key or IV, fails to decrypt with a CryptographicException.
/// </summary>
public class CryptoService : ICryptoService
{
    private const int TagSize = 16;

    /// <summary>
    /// encoding is a name Encoding.GetEncoding knows, e.g. "utf-8".
    /// </summary>
    public byte[] ConvertFrom(string input, string encoding)
    {
        return Encoding.GetEncoding(encoding).GetBytes(input);
    }

    public string EncryptString(string stringToEncrypt, byte[] keys, byte[] iv)
    {
        var plainText = Encoding.UTF8.GetBytes(stringToEncrypt);
        var result = new byte[plainText.Length + TagSize];

        using var aes = new AesGcm(keys, TagSize);
        aes.Encrypt(iv, plainText, result.AsSpan(0, plainText.Length), result.AsSpan(plainText.Length));
        return Convert.ToBase64String(result);
    }

    public string DecryptString(string encryptedValueWithAuthTag, byte[] keys, byte[] iv)
    {
        var data = Convert.FromBase64String(encryptedValueWithAuthTag);
        if (data.Length < TagSize)
        {
            throw new CryptographicException("The encrypted value is shorter than its authentication tag");
        }

        var plainText = new byte[data.Length - TagSize];

        using var aes = new AesGcm(keys, TagSize);
        aes.Decrypt(iv, data.AsSpan(0, plainText.Length), data.AsSpan(plainText.Length), plainText);
        return Encoding.UTF8.GetString(plainText);
    }
}
