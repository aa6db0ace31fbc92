using System;
using GeoJson.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeoJson.Net.Converters
{
    /// <summary>
    /// Converts one IPosition to and from a GeoJSON coordinate array, [longitude, latitude] plus
    /// the altitude when there is one. A JToken passed as existingValue is read instead of the
    /// reader, which is how PositionEnumerableConverter hands over each array item.
    /// </summary>
    public class PositionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IPosition).IsAssignableFromType(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = existingValue as JToken ?? JToken.Load(reader);
            if (token.Type == JTokenType.Null)
            {
                return null;
            }

            if (token is not JArray values || values.Count < 2)
            {
                throw new JsonSerializationException($"A GeoJSON position must be an array of at least two numbers, got: {token.ToString(Formatting.None)}");
            }

            double? altitude = values.Count > 2 && values[2].Type != JTokenType.Null
                ? values[2].Value<double>()
                : null;
            return new Position(values[1].Value<double>(), values[0].Value<double>(), altitude);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is not IPosition position)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartArray();
            writer.WriteValue(position.Longitude);
            writer.WriteValue(position.Latitude);
            if (position.Altitude.HasValue)
            {
                writer.WriteValue(position.Altitude.Value);
            }
            writer.WriteEndArray();
        }
    }
}
