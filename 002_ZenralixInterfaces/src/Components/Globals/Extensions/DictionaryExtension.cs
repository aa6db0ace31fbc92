using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Zenralix.Interfaces.Components.Globals.Extensions
{
    /// <summary>
    /// Null-tolerant helpers for the string-keyed option and property dictionaries that scripts and
    /// GeoJSON pass around.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class DictionaryExtension
    {
        /// <summary>
        /// The value, or null when the dictionary is null or has no such key.
        /// </summary>
        public static object GetValueOrNull(this IDictionary<string, object> dictionary, string key)
        {
            return dictionary != null && key != null && dictionary.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// True when the key holds true: a bool true or text that StringExtension.ToBoolean reads
        /// as true ("true" in any case, a non-zero number). Missing keys and null give false.
        /// </summary>
        public static bool IsTrue(this IDictionary<string, object> dictionary, string key)
        {
            return dictionary.GetValueOrNull(key) switch
            {
                bool flag => flag,
                null => false,
                var value => value.ToString().ToBoolean()
            };
        }

        /// <summary>
        /// Sets the key, adding it when missing.
        /// </summary>
        public static void AddOrUpdate(this IDictionary<string, object> dictionary, string key, object value)
        {
            dictionary[key] = value;
        }
    }
}
