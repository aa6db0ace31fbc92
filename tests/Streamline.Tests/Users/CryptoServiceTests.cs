using System.Security.Cryptography;
using Xunit;
using Zenralix.Implementations.Components.Services.Crypto.Standard;

namespace Streamline.Tests.Users;

/// <summary>
/// CryptoService: AES-GCM text whose authentication tag travels with it.
/// </summary>
public class CryptoServiceTests
{
    [Fact]
    public void DecryptsWhatItEncryptedAndRefusesAChangedValue()
    {
        var crypto = new CryptoService();
        var key = crypto.ConvertFrom("0123456789abcdef0123456789abcdef", "utf-8");
        // The 12-character ASCII text gives 12 bytes, the nonce size AES-GCM uses.
        var iv = crypto.ConvertFrom("nonce-12byte", "utf-8");

        var encrypted = crypto.EncryptString("Grüße, field team", key, iv);
        Assert.Equal("Grüße, field team", crypto.DecryptString(encrypted, key, iv));

        var bytes = Convert.FromBase64String(encrypted);
        // Flipping one bit of the last byte must make decryption refuse the text.
        bytes[^1] ^= 1;
        Assert.ThrowsAny<CryptographicException>(() => crypto.DecryptString(Convert.ToBase64String(bytes), key, iv));

        var otherIv = crypto.ConvertFrom("other-nonce!", "utf-8");
        // The right key with a different nonce must be refused as well.
        Assert.ThrowsAny<CryptographicException>(() => crypto.DecryptString(encrypted, key, otherIv));
    }
}
