using System;
using GeoJson.Net.Converters;
using Newtonsoft.Json;

namespace GeoJson.Net.Geometry
{
    /// <summary>
    /// GeoJSON Point: a single position.
    /// </summary>
    [JsonConverter(typeof(GeometryConverter))]
    public class Point : GeoJSONObjectBase, IGeometryObject
    {
        public Point(IPosition coordinates) : base(GeoJSONObjectType.Point)
        {
            // A point always has a position: null is refused here, so Coordinates is never null.
            Coordinates = coordinates ?? throw new ArgumentNullException(nameof(coordinates));
        }

        public IPosition Coordinates { get; }
    }
}
