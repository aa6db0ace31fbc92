/*
 * Turns arbitrary objects into text and reads attributes by member name through reflection.
 * Stringify passes strings through unchanged and serializes everything else to compact Json.NET
 * output with three converters. GetAttributeFrom searches the instance's type and then each of its
 * base types.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Globals.Converters;

namespace Zenralix.Interfaces.Components.Globals.Extensions
{
    [ExcludeFromCodeCoverage]
    public static class ObjectExtension
    {
        public static string Stringify(this object arg)
        {
            // Null and the empty string both give string.Empty; other types match "" only if their
            // own Equals says so.
            if (arg == null || arg.Equals(""))
            {
                return string.Empty;
            }

            // A string is returned as-is, without the JSON quotes serialization would add.
            if (arg is string)
            {
                return (string)arg;
            }

            // The settings are rebuilt on every call, and a reference loop is skipped instead of
            // throwing.
            var serializerSettings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Formatting = Formatting.None,
                Converters =
                {
                    new DoubleFormatConverter(),
                    new DateTimeFormatConverter("yyyy-MM-dd HH:mm"),
                    new JsonSerializableConverter()
                }
            };
            return JsonConvert.SerializeObject(arg, serializerSettings);
        }

        /// <summary>
        /// The T attribute on the field or property memberName of the instance's type, public or
        /// not, base classes included; null when the member or the attribute is missing.
        /// </summary>
        public static T GetAttributeFrom<T>(this object instance, string memberName) where T : Attribute
        {
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            // Base types are walked because GetField and GetProperty on a derived type do not
            // return private members declared on a base class.
            for (var type = instance?.GetType(); type != null; type = type.BaseType)
            {
                MemberInfo member = (MemberInfo)type.GetField(memberName, Flags) ?? type.GetProperty(memberName, Flags);
                // The first type that declares the member ends the search, whether or not it has
                // the attribute; a field is preferred over a property.
                if (member != null)
                {
                    return member.GetCustomAttribute<T>();
                }
            }

            return null;
        }
    }
}
