/*
 * Newtonsoft.Json converter for IJsonSerializable types that only writes. The object is replaced
 * by whatever its ToJson returns, and the same serializer writes that, so ToJson decides the JSON
 * shape.
 */
using System;
using Newtonsoft.Json;

namespace Zenralix.Interfaces.Components.Globals.Converters
    {
    public class JsonSerializableConverter : JsonConverter
        {
        public override bool CanConvert(Type objectType) => typeof(IJsonSerializable).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
            // A value that is not IJsonSerializable throws, and the message names its type, or
            // leaves the name blank for null.
            if(value is IJsonSerializable serializable)
                serializer.Serialize(writer, serializable.ToJson());
            else
                throw new JsonSerializationException($"An object of type {value?.GetType().Name} does not implement IJsonSerializable.");
            }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            throw new NotSupportedException("Deserialization is not supported by this converter.");

        public override bool CanRead => false;
        }
    }
