using System.Collections.Generic;
using GeoJson.Net.Converters;
using GeoJson.Net.Geometry;
using Newtonsoft.Json;

namespace GeoJson.Net.Feature
{
    /// <summary>
    /// GeoJSON Feature: a geometry with free-form properties and an optional id. The properties
    /// dictionary passed in is kept as the same instance (never null: an empty one is created);
    /// after deserialization nested JSON values stay JObject/JArray.
    /// </summary>
    public class Feature : GeoJSONObjectBase
    {
        [JsonConstructor]
        public Feature(IGeometryObject geometry, IDictionary<string, object> properties = null, string id = null)
            : base(GeoJSONObjectType.Feature)
        {
            Geometry = geometry;
            Properties = properties ?? new Dictionary<string, object>();
            Id = id;
        }

        /// <summary>
        /// Written only when set; a numeric id in the JSON is read as its text.
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; }

        [JsonProperty("geometry", NullValueHandling = NullValueHandling.Include)]
        [JsonConverter(typeof(GeometryConverter))]
        public IGeometryObject Geometry { get; }

        [JsonProperty("properties")]
        public IDictionary<string, object> Properties { get; }
    }
}
