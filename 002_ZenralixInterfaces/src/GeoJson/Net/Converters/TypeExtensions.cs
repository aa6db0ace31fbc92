/*
 * Adds a reflection helper that checks type assignability through TypeInfo, for the converters'
 * CanConvert checks.
 */
using System;
using System.Reflection;

namespace GeoJson.Net.Converters
{
    public static class TypeExtensions
    {
        public static bool IsAssignableFromType(this Type self, Type other)
        {
            return self.GetTypeInfo().IsAssignableFrom(other.GetTypeInfo());
        }
    }
}
