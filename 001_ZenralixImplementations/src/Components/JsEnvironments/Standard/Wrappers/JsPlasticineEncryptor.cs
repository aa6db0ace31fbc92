/*
 * Passes encryption and decryption calls straight to the crypto service with the caller's key and
 * IV bytes, adding no checks or state of its own.
 */
using Zenralix.Interfaces.Components.Services.Crypto;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

public class JsPlasticineEncryptor
{
    private readonly ICryptoService _cryptoService;

    public JsPlasticineEncryptor(ICryptoService cryptoService)
    {
        _cryptoService = cryptoService;
    }

    public string encriptString(string stringToEncrypt, byte[] keys, byte[] iv)
    {
        return _cryptoService.EncryptString(stringToEncrypt, keys, iv);
    }

    public  string decryptString(string encryptedValueWithAuthTag, byte[] keys, byte[] iv)
    {
        return _cryptoService.DecryptString(encryptedValueWithAuthTag, keys, iv);
    }
}
