/*
 * Json.NET converter for FlexAttribute and its subclasses. Writing emits an object with two
 * properties whose names are taken from the DataMember attributes on FlexAttribute's _name and
 * _value fields. Reading walks the object's properties by hand, picks up "name" and "v", and
 * returns a new FlexAttribute.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Interfaces.Components.Beans.JsonConverters;

public class FlexAttributeConverter : JsonConverter
{
    private const string FieldName = "_name";
    private const string FieldNameValue = "_value";
    
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<FlexAttributeConverter>();

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        try
        {
            var item = value as FlexAttribute;

            writer.WriteStartObject();

            // The key comes from the DataMember attribute on the _name field, so changing that
            // attribute changes the written key.
            string name = value.GetAttributeFrom<System.Runtime.Serialization.DataMemberAttribute>(FieldName).Name;

            writer.WritePropertyName(name);
            serializer.Serialize(writer, item?.Name);

            name = value.GetAttributeFrom<System.Runtime.Serialization.DataMemberAttribute>(FieldNameValue).Name;

            writer.WritePropertyName(name);
            serializer.Serialize(writer, item?.Value);

            writer.WriteEndObject();
        }
        catch (Exception ex)
        {
            // Errors are logged with their message and stack trace and are not rethrown.
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
        }
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        string name = string.Empty;
        object? value = null;

        // Moves from StartObject to the first property name. Each loop pass reads a name, steps
        // onto its value, then steps to the next name or to EndObject.
        reader.Read();
        while (reader.TokenType != JsonToken.EndObject)
        {
            string field = reader.Value.ToString();

            reader.Read();

            if (field.Equals("name"))
            {
                name = reader.Value.ToString();
            }

            if (field.Equals("v"))
            {
                // Nested objects become JObject, and other values go through typeof(object). A
                // missing key leaves name empty or value null, and unknown keys with plain values
                // are skipped.
                value = serializer.Deserialize(reader, reader.TokenType == JsonToken.StartObject
                    ? typeof(JObject)
                    : typeof(object));
            }

            reader.Read();
        }

        return new FlexAttribute
        {
            Name = name, Value = value
        };
    }

    public override bool CanConvert(Type objectType)
    {
        // Accepts FlexAttribute and any type derived from it.
        return typeof(FlexAttribute).IsAssignableFrom(objectType);
    }
}
