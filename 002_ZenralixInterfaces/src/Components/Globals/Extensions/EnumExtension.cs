using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Zenralix.Interfaces.Components.Globals.Extensions
{
    /// <summary>
    /// Maps enum members to and from the text in their [Description] attributes, the form used in
    /// server JSON and stored settings.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class EnumExtension
    {
        /// <summary>
        /// The [Description] text of the member or of an alias of it, else its name; a combined or
        /// undefined value gives its ToString text and null gives null.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            if (value == null)
            {
                return null;
            }

            // An alias shares its value with the member it spells differently, and ToString may
            // give either name, so the description is looked up across every member of the value.
            var name = value.ToString();
            return value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                       .Where(field => Equals(field.GetValue(null), value))
                       .Select(field => field.GetCustomAttribute<DescriptionAttribute>()?.Description)
                       .FirstOrDefault(description => description != null)
                   ?? name;
        }

        /// <summary>
        /// The member whose [Description] text or name equals the given text. Exact matches win over
        /// case-insensitive ones, descriptions over names. Throws ArgumentNullException for null
        /// and ArgumentException when nothing matches, so callers can fall back to a default.
        /// </summary>
        public static T GetValueFromDescription<T>(this string description) where T : struct, Enum
        {
            if (description == null)
            {
                throw new ArgumentNullException(nameof(description));
            }

            var fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (var comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
            {
                foreach (var field in fields)
                {
                    if (string.Equals(field.GetCustomAttribute<DescriptionAttribute>()?.Description, description, comparison))
                    {
                        return (T)field.GetValue(null);
                    }
                }

                foreach (var field in fields)
                {
                    if (string.Equals(field.Name, description, comparison))
                    {
                        return (T)field.GetValue(null);
                    }
                }
            }

            throw new ArgumentException($"'{description}' is not a description or name of {typeof(T).Name}", nameof(description));
        }
    }
}
