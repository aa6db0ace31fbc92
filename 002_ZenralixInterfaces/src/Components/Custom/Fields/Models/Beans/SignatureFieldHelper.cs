/*
 * Converts signature images between raw bytes and a PNG data URI string. GetImageBytes takes the
 * base64 text after the "data:image/png;base64," prefix and decodes it. It returns null when
 * matching or decoding throws, as on null input or invalid base64. ConstructValue builds the same
 * prefixed form and gives an empty string when there are no bytes.
 */
using System;
using System.Text.RegularExpressions;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans
{
    public static class SignatureFieldHelper
    {
        public static bool HasImage(string? value)
        {
            byte[]? bytes = GetImageBytes(value);
            // A null result and an empty result both count as no image.
            return bytes != null && bytes.Length != 0;
        }

        public static bool HasImage(byte[]? bytes)
        {
            return bytes != null && bytes.Length != 0;
        }

        public static byte[]? GetImageBytes(string? value)
        {
            try
            {
                var regex = new Regex("data:image/png;base64,(\\S+)");
                var match = regex.Match(value!);
                var s = match.Groups[1].Value;
                return Convert.FromBase64String(s);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string ConstructValue(byte[]? bytes)
        {
            if (bytes == null || bytes.Length == 0) return string.Empty;
            return "data:image/png;base64," + Convert.ToBase64String(bytes);
        }
    }
}
