using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GeoJson.Net.Converters;
using Newtonsoft.Json;

namespace GeoJson.Net.Geometry
{
    /// <summary>
    /// GeoJSON Polygon: the first ring is the outer boundary, any further rings are holes. Rings
    /// are kept as given; closing them (last position equal to the first) is up to the caller.
    /// </summary>
    [JsonConverter(typeof(GeometryConverter))]
    public class Polygon : GeoJSONObjectBase, IGeometryObject
    {
        public Polygon(IEnumerable<LineString> coordinates) : base(GeoJSONObjectType.Polygon)
        {
            if (coordinates == null)
            {
                throw new ArgumentNullException(nameof(coordinates));
            }

            Coordinates = new ReadOnlyCollection<LineString>(coordinates.ToList());
        }

        public ReadOnlyCollection<LineString> Coordinates { get; }
    }
}
