using GeoJson.Net.CoordinateReferenceSystem;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GeoJson.Net
{
    /// <summary>
    /// Shared members of the GeoJSON classes. Type is written as its GeoJSON name ("Point",
    /// "Feature", ...); the CRS member is not read or written, and bbox only when set.
    /// </summary>
    public abstract class GeoJSONObjectBase : IGeoJSONObject
    {
        protected GeoJSONObjectBase(GeoJSONObjectType type)
        {
            Type = type;
        }

        [JsonProperty("type", Order = -10)]
        [JsonConverter(typeof(StringEnumConverter))]
        public GeoJSONObjectType Type { get; }

        [JsonIgnore]
        public ICRSObject CRS { get; set; }

        [JsonProperty("bbox", NullValueHandling = NullValueHandling.Ignore)]
        public double[] BoundingBoxes { get; set; }
    }
}
