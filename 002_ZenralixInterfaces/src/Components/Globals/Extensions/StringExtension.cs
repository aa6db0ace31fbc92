using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Components.Globals.Extensions
{
    /// <summary>
    /// Conversions of stored and entered text. Numbers are read with the invariant culture (dot
    /// decimal separator); the plain To* conversions never throw and give 0/false/empty for text
    /// they cannot read, except ToDateTime, which throws FormatException (check with IsDateTime).
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class StringExtension
    {
        private static readonly CultureInfo EnGb = CultureInfo.GetCultureInfo("en-GB");

        /// <summary>
        /// Exact date formats tried first, before the en-GB (day first) and invariant parsers.
        /// </summary>
        private static readonly string[] DateTimeFormats =
        {
            DateTimeExtension.ZenralixFormat,
            "yyyy-MM-dd HH:mm:ss.FFFFFFF zzz",
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd HH:mm",
            "yyyy-MM-dd",
            "dd/MM/yyyy HH:mm:ss",
            "dd/MM/yyyy HH:mm",
            "dd/MM/yyyy"
        };

        private static readonly HashSet<string> ImageExtensions = new(StringComparer.OrdinalIgnoreCase)
        {
            "jpg", "jpeg", "jpe", "png", "gif", "bmp", "webp", "heic", "heif", "tif", "tiff"
        };

        private static readonly HashSet<string> VideoExtensions = new(StringComparer.OrdinalIgnoreCase)
        {
            "mp4", "m4v", "mov", "3gp", "3g2", "avi", "mkv", "webm", "wmv", "flv", "mpg", "mpeg", "ts"
        };

        #region Numbers

        /// <summary>
        /// The integer in the text, defaultValue when there is none. Surrounding spaces are allowed
        /// and a decimal is truncated ("12.7" gives 12); out-of-range values give defaultValue.
        /// </summary>
        public static int ToNumeric(this string value, int defaultValue = 0)
        {
            return TryParseInt(value, out var result) ? result : defaultValue;
        }

        public static long ToLong(this string value)
        {
            return value.ToLong(out _);
        }

        /// <summary>
        /// 0 and an error message when the text is not a whole number in the long range;
        /// errorMessage is null on success.
        /// </summary>
        public static long ToLong(this string value, out string errorMessage)
        {
            if (long.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
            {
                errorMessage = null;
                return result;
            }

            errorMessage = $"'{value}' is not a valid integer number";
            return 0;
        }

        public static double ToDouble(this string value)
        {
            return value.ToDouble(out _);
        }

        /// <summary>
        /// Reads "1.5" and also "1,5" (a single comma taken as the decimal separator); 0 and an
        /// error message otherwise. errorMessage is null on success.
        /// </summary>
        public static double ToDouble(this string value, out string errorMessage)
        {
            if (double.TryParse(NormalizeDecimal(value), NumberStyles.Float, CultureInfo.InvariantCulture, out var result)
                && !double.IsNaN(result) && !double.IsInfinity(result))
            {
                errorMessage = null;
                return result;
            }

            errorMessage = $"'{value}' is not a valid number";
            return 0;
        }

        public static decimal ToDecimal(this string value)
        {
            return value.ToDecimal(out _);
        }

        /// <summary>
        /// Same reading rules as ToDouble, with decimal precision and range.
        /// </summary>
        public static decimal ToDecimal(this string value, out string errorMessage)
        {
            if (decimal.TryParse(NormalizeDecimal(value), NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
            {
                errorMessage = null;
                return result;
            }

            errorMessage = $"'{value}' is not a valid number";
            return 0;
        }

        /// <summary>
        /// Integers from a list such as "1,2,3", "[1, 2, 3]" (also JSON spread over lines) or
        /// "4 2"; items that are not integers are skipped, null or empty text gives an empty array.
        /// </summary>
        public static int[] ToNumericArray(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Array.Empty<int>();
            }

            var items = value.Split(new[] { ',', ';', '[', ']', '"', '\'', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var result = new List<int>(items.Length);
            foreach (var item in items)
            {
                if (TryParseInt(item, out var number))
                {
                    result.Add(number);
                }
            }

            return result.ToArray();
        }

        public static bool IsDigitsOnly(this string value)
        {
            return !string.IsNullOrEmpty(value) && value.All(c => c >= '0' && c <= '9');
        }

        #endregion

        #region Text

        /// <summary>
        /// Items of a multi-value text: a JSON array ("[\"a\",\"b\"]") gives its items as text,
        /// anything else is split at commas. Items are trimmed and empty ones dropped.
        /// </summary>
        public static string[] ToStringArray(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Array.Empty<string>();
            }

            var text = value.Trim();
            if (text.StartsWith("[") && text.EndsWith("]"))
            {
                try
                {
                    return JArray.Parse(text)
                        .Select(token => token is JValue jValue ? Convert.ToString(jValue.Value, CultureInfo.InvariantCulture) : token.ToString(Formatting.None))
                        .Select(item => item?.Trim())
                        .Where(item => !string.IsNullOrEmpty(item))
                        .ToArray();
                }
                catch (JsonException)
                {
                    text = text.Substring(1, text.Length - 2);
                }
            }

            return text.Split(',')
                .Select(item => item.Trim())
                .Where(item => item.Length > 0)
                .ToArray();
        }

        /// <summary>
        /// Doubles single quotes so the text can go inside a '...' SQLite literal: O'Neil gives
        /// O''Neil. Null stays null.
        /// </summary>
        public static string SqliteQuotes(this string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// The text with every occurrence of each substring removed, in the given order.
        /// </summary>
        public static string RemoveSubstrings(this string value, params string[] substrings)
        {
            if (string.IsNullOrEmpty(value) || substrings == null)
            {
                return value;
            }

            return substrings
                .Where(substring => !string.IsNullOrEmpty(substring))
                .Aggregate(value, (current, substring) => current.Replace(substring, string.Empty));
        }

        /// <summary>
        /// True when the text contains at least one of the substrings (ordinal); null text gives
        /// false.
        /// </summary>
        public static bool ContainsAny(this string value, params string[] substrings)
        {
            return value != null && substrings != null
                                 && substrings.Any(substring => substring != null && value.Contains(substring, StringComparison.Ordinal));
        }

        /// <summary>
        /// Case-insensitive search that tolerates null: null text or null query gives false.
        /// </summary>
        public static bool ContainsSafe(this string value, string query)
        {
            return value != null && query != null && value.Contains(query, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Booleans and dates

        /// <summary>
        /// True for "true" in any case and for non-zero numbers; spaces, brackets and quotes around
        /// the value are ignored, so "(true)" is true. Anything else, null included, is false.
        /// </summary>
        public static bool ToBoolean(this string value)
        {
            var text = TrimBoolean(value);
            if (bool.TryParse(text, out var result))
            {
                return result;
            }

            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) && number != 0;
        }

        /// <summary>
        /// True only for the literals true and false (any case, same trimming as ToBoolean).
        /// </summary>
        public static bool IsBoolean(this string value)
        {
            return bool.TryParse(TrimBoolean(value), out _);
        }

        /// <summary>
        /// Reads the formats the app stores and shows: DateTimeExtension.ZenralixFormat
        /// ("yyyy-MM-dd HH:mm:ss zzz"), ISO 8601, "yyyy-MM-dd[ HH:mm[:ss]]" and "dd/MM/yyyy[ HH:mm[:ss]]".
        /// Text with an offset comes back as local time. Throws FormatException for anything else.
        /// </summary>
        public static DateTime ToDateTime(this string value)
        {
            if (TryParseDateTime(value, out var result))
            {
                return result;
            }

            throw new FormatException($"'{value}' is not a recognised date and time");
        }

        public static bool IsDateTime(this string value)
        {
            return TryParseDateTime(value, out _);
        }

        /// <summary>
        /// True for text made only of date and time characters (digits, spaces, - : / . + T Z) with
        /// at least one digit, i.e. a literal date rather than a script.
        /// </summary>
        public static bool IsDateTimeSymbolsOnly(this string value)
        {
            return !string.IsNullOrWhiteSpace(value)
                   && value.Any(char.IsDigit)
                   && value.All(c => char.IsDigit(c) || char.IsWhiteSpace(c) || "-:/.+TZ".IndexOf(c) >= 0);
        }

        #endregion

        #region Files and scripts

        /// <summary>
        /// True for image file extensions; accepts "jpg", ".JPG" or a whole file name.
        /// </summary>
        public static bool IsImage(this string extension)
        {
            return ImageExtensions.Contains(GetExtension(extension));
        }

        /// <summary>
        /// True for video file extensions; accepts "mp4", ".MP4" or a whole file name.
        /// </summary>
        public static bool IsVideo(this string extension)
        {
            return VideoExtensions.Contains(GetExtension(extension));
        }

        /// <summary>
        /// True when a signature value holds a non-empty PNG data URL (see SignatureFieldHelper).
        /// </summary>
        public static bool HasImage(this string value)
        {
            return SignatureFieldHelper.HasImage(value);
        }

        /// <summary>
        /// Prepares a stored script for the shared JS engine. A script written as a function body
        /// (a return statement outside any braces) is wrapped in its own function, so its var and
        /// function declarations do not leak into the globals later scripts see; its return value
        /// is the result. Other scripts are returned trimmed, their last expression being the result.
        /// An empty script gives "true" when isCondition (no rule means satisfied), else "".
        /// </summary>
        public static string GetShieldScript(this string script, bool isCondition = false)
        {
            if (string.IsNullOrWhiteSpace(script))
            {
                return isCondition ? "true" : string.Empty;
            }

            var body = script.Trim();
            return HasTopLevelReturn(body) ? $"(function () {{\n{body}\n}})();" : body;
        }

        #endregion

        #region Private

        private static bool TryParseInt(string value, out int result)
        {
            var text = value?.Trim();
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                return true;
            }

            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                && number >= int.MinValue && number <= int.MaxValue)
            {
                result = (int)Math.Truncate(number);
                return true;
            }

            result = 0;
            return false;
        }

        /// <summary>
        /// "1,5" becomes "1.5" when the comma is the only separator; other text is only trimmed.
        /// </summary>
        private static string NormalizeDecimal(string value)
        {
            var text = value?.Trim();
            return text != null && text.IndexOf('.') < 0 && text.Count(c => c == ',') == 1
                ? text.Replace(',', '.')
                : text;
        }

        private static string TrimBoolean(string value)
        {
            return value?.Trim().Trim('(', ')', '"', '\'').Trim();
        }

        private static bool TryParseDateTime(string value, out DateTime result)
        {
            var text = value?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                result = default;
                return false;
            }

            return DateTime.TryParseExact(text, DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result)
                   || DateTime.TryParse(text, EnGb, DateTimeStyles.AllowWhiteSpaces, out result)
                   || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result);
        }

        private static string GetExtension(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            var text = value.Trim();
            var dot = text.LastIndexOf('.');
            return dot >= 0 ? text.Substring(dot + 1) : text;
        }

        /// <summary>
        /// Looks for the keyword return at brace depth 0, skipping string literals, template
        /// literals and comments; return inside nested functions does not count.
        /// </summary>
        private static bool HasTopLevelReturn(string script)
        {
            var depth = 0;
            for (var i = 0; i < script.Length; i++)
            {
                var c = script[i];
                if (c == '"' || c == '\'' || c == '`')
                {
                    for (i++; i < script.Length && script[i] != c; i++)
                    {
                        if (script[i] == '\\')
                        {
                            i++;
                        }
                    }
                }
                else if (c == '/' && i + 1 < script.Length && script[i + 1] == '/')
                {
                    i = script.IndexOf('\n', i);
                    if (i < 0)
                    {
                        return false;
                    }
                }
                else if (c == '/' && i + 1 < script.Length && script[i + 1] == '*')
                {
                    i = script.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    if (i < 0)
                    {
                        return false;
                    }
                    i++;
                }
                else if (c == '{')
                {
                    depth++;
                }
                else if (c == '}')
                {
                    depth--;
                }
                else if (depth == 0 && c == 'r' && string.CompareOrdinal(script, i, "return", 0, 6) == 0
                         && (i == 0 || !IsIdentifierChar(script[i - 1]))
                         && (i + 6 >= script.Length || !IsIdentifierChar(script[i + 6])))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsIdentifierChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '.';
        }

        #endregion
    }
}
