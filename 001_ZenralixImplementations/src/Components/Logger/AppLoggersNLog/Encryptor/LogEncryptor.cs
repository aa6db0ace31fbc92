/*
 * Replaces each character with its bitwise complement, keeping the original wherever the
 * complement falls outside the XML-valid character ranges.
 */
using System.Linq;

namespace Zenralix.Implementations.Components.Logger.AppLoggersNLog.Encryptor;

public class LogEncryptor
{
    public static string EncryptData(string src)
    {
        return new string(src.ToCharArray().Select(Encrypt).ToArray());
    }
    
    public static char Encrypt(char ch)
    {
        var ret = (char)~ch;
        // Example: 'A' (0x0041) becomes 0xFFBE, inside 0xE000–0xFFFD, so it is kept.
        if (ret is >= (char)32 and <= (char)0xD7FF or >= (char)0xE000 and <= (char)0xFFFD or '\x0009' or '\x000A' or '\x000D')
            return ret;
        return ch;
    }
}
