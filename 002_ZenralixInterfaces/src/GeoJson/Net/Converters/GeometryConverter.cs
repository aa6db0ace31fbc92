using System;
using System.Collections.Generic;
using System.Linq;
using GeoJson.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeoJson.Net.Converters
{
    /// <summary>
    /// Reads and writes the geometries this copy supports (Point, LineString, Polygon) as GeoJSON
    /// geometry objects, {"type": ..., "coordinates": ...}, so an IGeometryObject member can be
    /// deserialized into the right class. Other geometry types are rejected with a
    /// JsonSerializationException; JSON null stays null.
    /// </summary>
    public class GeometryConverter : JsonConverter
    {
        private static readonly PositionConverter PositionConverter = new PositionConverter();
        private static readonly PositionEnumerableConverter PositionsConverter = new PositionEnumerableConverter();

        public override bool CanConvert(Type objectType)
        {
            return typeof(IGeometryObject).IsAssignableFromType(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The whole value is loaded first, so "coordinates" or "bbox" may come before "type".
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Null)
            {
                return null;
            }

            if (token is not JObject geometry)
            {
                throw new JsonSerializationException($"A GeoJSON geometry must be an object, got: {token.Type}");
            }

            // Key names and the type name are matched without regard to case, so "point" and
            // "POINT" both read.
            var typeName = geometry.GetValue("type", StringComparison.OrdinalIgnoreCase)?.Value<string>();
            var coordinates = geometry.GetValue("coordinates", StringComparison.OrdinalIgnoreCase);
            // A missing type, an unknown type name, or coordinates that are not an array all
            // throw. Enum.TryParse also accepts a number in the string.
            if (!Enum.TryParse(typeName, true, out GeoJSONObjectType type) || coordinates is not JArray array)
            {
                throw new JsonSerializationException($"Not a GeoJSON geometry: {geometry.ToString(Formatting.None)}");
            }

            IGeometryObject result = type switch
            {
                GeoJSONObjectType.Point => new Point(ReadPosition(array, serializer)),
                GeoJSONObjectType.LineString => ReadLineString(array, serializer),
                GeoJSONObjectType.Polygon => new Polygon(array.Select(ring => ReadLineString(ring as JArray, serializer)).ToList()),
                _ => throw new JsonSerializationException($"GeoJSON geometry type {type} is not supported")
            };

            // A bbox is kept only when it is an array, and only on results derived from
            // GeoJSONObjectBase. Anything else is ignored.
            var bbox = geometry.GetValue("bbox", StringComparison.OrdinalIgnoreCase);
            if (bbox is JArray && result is GeoJSONObjectBase geoJsonObject)
            {
                geoJsonObject.BoundingBoxes = bbox.ToObject<double[]>();
            }

            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartObject();
            writer.WritePropertyName("type");
            // The enum member name is written, e.g. "LineString", which the reader parses back.
            writer.WriteValue(((IGeometryObject)value).Type.ToString());
            writer.WritePropertyName("coordinates");
            switch (value)
            {
                case Point point:
                    PositionConverter.WriteJson(writer, point.Coordinates, serializer);
                    break;
                case LineString lineString:
                    PositionsConverter.WriteJson(writer, lineString.Coordinates, serializer);
                    break;
                case Polygon polygon:
                    // A polygon is written as an array of rings, each ring an array of positions.
                    writer.WriteStartArray();
                    foreach (var ring in polygon.Coordinates)
                    {
                        PositionsConverter.WriteJson(writer, ring.Coordinates, serializer);
                    }
                    writer.WriteEndArray();
                    break;
                default:
                    throw new JsonSerializationException($"GeoJSON geometry {value.GetType().Name} is not supported");
            }

            // The bbox is written after the coordinates and omitted when null.
            if (value is GeoJSONObjectBase { BoundingBoxes: not null } geoJsonObject)
            {
                writer.WritePropertyName("bbox");
                serializer.Serialize(writer, geoJsonObject.BoundingBoxes);
            }

            writer.WriteEndObject();
        }

        private static IPosition ReadPosition(JArray coordinates, JsonSerializer serializer)
        {
            return (IPosition)PositionConverter.ReadJson(coordinates.CreateReader(), typeof(IPosition), coordinates, serializer);
        }

        private static LineString ReadLineString(JArray coordinates, JsonSerializer serializer)
        {
            if (coordinates == null)
            {
                throw new JsonSerializationException("A GeoJSON line or ring must be an array of positions");
            }

            var positions = (IEnumerable<IPosition>)PositionsConverter.ReadJson(coordinates.CreateReader(),
                typeof(IEnumerable<IPosition>), coordinates, serializer);
            return new LineString(positions);
        }
    }
}
