/*
 * Converts between a JSON array of positions and IEnumerable<IPosition> for Newtonsoft.Json by
 * handing each element to one shared PositionConverter. Reading takes the existing value if it is
 * already a JArray, or otherwise deserializes a JArray from the reader, then maps each token
 * through the position converter. Writing wraps the positions in array start and end tokens, and
 * any other value is rejected.
 */
using System.Collections.Generic;
using System.Linq;
using GeoJson.Net.Converters;
using GeoJson.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// ReSharper disable once CheckNamespace
namespace GeoJson.Net.Converters
{
    public class PositionEnumerableConverter : JsonConverter
    {
        /// <summary>
        /// One static instance serves both ReadJson and WriteJson, so every element goes through
        /// the same position logic.
        /// </summary>
        private static readonly PositionConverter PositionConverter = new PositionConverter();

        public override bool CanConvert(System.Type objectType)
        {
            // True when objectType can be assigned to IEnumerable<IPosition>, for example
            // List<IPosition> or IPosition[].
            return typeof(IEnumerable<IPosition>).IsAssignableFromType(objectType);
        }

        public override object ReadJson(JsonReader reader,
            System.Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            // existingValue is used only when it is a JArray; any other existing value is ignored
            // and the array is read from the reader.
            var positionTokens = existingValue as JArray ?? serializer.Deserialize<JArray>(reader);
            // Select is deferred, so each token is converted only when the result is enumerated,
            // and again on each later enumeration. Each token gets its own reader and is also
            // passed as existingValue. Cast throws during enumeration if a converted element is
            // not an IPosition.
            return positionTokens.Select(pos => (object)PositionConverter.ReadJson(pos.CreateReader(), typeof(IPosition), pos, serializer)).Cast<IPosition>();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is IEnumerable<IPosition> positions)
            {
                writer.WriteStartArray();
                foreach (var pos in positions)
                {
                    PositionConverter.WriteJson(writer, pos, serializer);
                }
                writer.WriteEndArray();
                return;
            }

            // Reached for null and for anything that is not an IEnumerable<IPosition>.
            throw new System.ArgumentException("PositionEnumerableConverter: unsupported value type");
        }
    }
}
