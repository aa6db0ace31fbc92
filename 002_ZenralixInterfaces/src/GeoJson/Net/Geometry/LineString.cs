using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GeoJson.Net.Converters;
using Newtonsoft.Json;

namespace GeoJson.Net.Geometry
{
    /// <summary>
    /// GeoJSON LineString: an ordered list of positions. The count is not checked, because the
    /// drawing tools build a line one vertex at a time (a one-point line is allowed here).
    /// </summary>
    [JsonConverter(typeof(GeometryConverter))]
    public class LineString : GeoJSONObjectBase, IGeometryObject
    {
        public LineString(IEnumerable<IPosition> coordinates) : base(GeoJSONObjectType.LineString)
        {
            if (coordinates == null)
            {
                throw new ArgumentNullException(nameof(coordinates));
            }

            Coordinates = new ReadOnlyCollection<IPosition>(coordinates.ToList());
        }

        /// <summary>
        /// Each item is a GeoJSON coordinate array: [longitude, latitude] or [longitude, latitude,
        /// altitude].
        /// </summary>
        public LineString(IEnumerable<IEnumerable<double>> coordinates)
            : this(coordinates?.Select(ToPosition) ?? throw new ArgumentNullException(nameof(coordinates)))
        {
        }

        public ReadOnlyCollection<IPosition> Coordinates { get; }

        private static IPosition ToPosition(IEnumerable<double> coordinate)
        {
            var values = coordinate?.ToArray() ?? Array.Empty<double>();
            if (values.Length < 2)
            {
                throw new ArgumentException("A position needs at least longitude and latitude.", nameof(coordinate));
            }

            return new Position(values[1], values[0], values.Length > 2 ? values[2] : null);
        }
    }
}
