/*
 * Converts a string to bytes using a named encoding, and encrypts or decrypts strings with the
 * given key and IV bytes.
 */
namespace Zenralix.Interfaces.Components.Services.Crypto;

public interface ICryptoService
{
    byte[] ConvertFrom(string input, string encoding);
    string EncryptString(string stringToEncrypt, byte[] keys, byte[] iv);
    string DecryptString(string encryptedValueWithAuthTag, byte[] keys, byte[] iv);
}
