/*
 * Converts a string into bytes, using the encoding scripts name in the call.
 */
using System;
using System.Text;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

public class JsBuffer
{
    public byte[] from(string input, string encoding)
    {
        // `encoding` must not be null. Names not listed below fall through to the platform default
        // encoding.
        switch (encoding.ToLower())
        {
            case "base64":
                return Convert.FromBase64String(input);
            case "utf-8":
                return Encoding.UTF8.GetBytes(input);
            case "hex":
                // Each pair of hex characters becomes one byte, high digit first. For example,
                // `"4f"` gives 4 << 4 | 15 = 79. An odd-length input throws when the last pair
                // reads past the end.
                var bytes = new byte[input.Length / 2];
                for (var i = 0; i < input.Length; i += 2)
                {
                    bytes[i / 2] = Convert.ToByte(Convert.ToInt32(input[i].ToString(), 16) << 4 
                                                  | Convert.ToInt32(input[i + 1].ToString(), 16));
                } 
                return bytes;
        }

        return Encoding.Default.GetBytes(input);
    }

}
