/*
 * Converts the CustomViewType flags enum to and from one JSON string of comma-separated member
 * descriptions. WriteJson and ReadJson both use reflection over the enum's fields: GetDescription
 * turns a member into its Description text, and FromDescription turns text back into a member.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;

namespace Zenralix.Interfaces.Components.Globals.Converters
    {
    public class CustomViewTypeConverter:JsonConverter<CustomViewType>
        {
        public override void WriteJson(JsonWriter writer, CustomViewType value, JsonSerializer serializer)
            {
            // Unknown is written under its own description instead of being tested against each
            // member with HasFlag.
            if(value == CustomViewType.Unknown)
                {
                writer.WriteValue(GetDescription(CustomViewType.Unknown));
                return;
                }

            // Every named member whose bits are all contained in value is listed, in declaration
            // order, once even when aliases share it. If the enum defines a member that combines
            // other members, that member is listed as well as its parts.
            var values = 
                   from CustomViewType v in Enum.GetValues(typeof(CustomViewType)).Cast<CustomViewType>().Distinct()
                   where v != CustomViewType.Unknown && value.HasFlag(v)
                   select GetDescription(v);

            // Parts are joined with a bare comma. If no listed member is contained, an empty
            // string is written, and ReadJson reads that back as Unknown.
            writer.WriteValue(string.Join(",", values));
            }

        public override CustomViewType ReadJson(
            JsonReader reader,
            Type objectType,
            CustomViewType existingValue,
            bool hasExistingValue,
            JsonSerializer serializer)
            {
            // Any token other than a string throws, including a JSON null, instead of falling back
            // to Unknown.
            if(reader.TokenType != JsonToken.String)
                {
                throw new JsonSerializationException("Expected string value");
                }

            var valueString = reader.Value?.ToString();
            if(string.IsNullOrWhiteSpace(valueString))
                {
                return CustomViewType.Unknown;
                }

            var parts = valueString.Split(',');
            var result = CustomViewType.Unknown;
            foreach(var part in parts)
                {
                var trimmed = part.Trim();
                // Parts are trimmed, so "a, b" and "a,b" read the same. A repeated part changes
                // nothing, and one unmatched part makes FromDescription throw, which fails the
                // whole read.
                result |= FromDescription(trimmed);
                }

            return result;
            }

        private static string GetDescription(CustomViewType value)
            {
            var field = typeof(CustomViewType).GetField(value.ToString());
            if(field is not null)
                {
                var attribute = field.GetCustomAttribute<DescriptionAttribute>();
                // A member without a Description attribute is written under its own name.
                return attribute?.Description ?? value.ToString();
                }

            return value.ToString();
            }

        private static CustomViewType FromDescription(string description)
            {
            var fields = typeof(CustomViewType).GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach(FieldInfo fieldInfo in fields)
                {
                var attribute = fieldInfo.GetCustomAttribute<DescriptionAttribute>();
                // A part matches either the Description text or the member name, ignoring case, so
                // input may use either form.
                if((attribute is not null && string.Equals(attribute.Description, description, StringComparison.OrdinalIgnoreCase)) ||
                        string.Equals(fieldInfo.Name, description, StringComparison.OrdinalIgnoreCase))
                    {
                    return (CustomViewType)fieldInfo.GetValue(null);
                    }
                }

            throw new JsonSerializationException($"Unknown CustomViewType description '{description}'");
            }
        }
    }
