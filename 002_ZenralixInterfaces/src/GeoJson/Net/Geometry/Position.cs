using System.Globalization;
using GeoJson.Net.Converters;
using Newtonsoft.Json;

namespace GeoJson.Net.Geometry
{
    /// <summary>
    /// A geographic position. The constructor takes latitude first, while GeoJSON text writes
    /// [longitude, latitude(, altitude)] (see PositionConverter).
    /// </summary>
    [JsonConverter(typeof(PositionConverter))]
    public class Position : IPosition
    {
        public Position(double latitude, double longitude, double? altitude = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double? Altitude { get; }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0}, {1}{2}]", Longitude, Latitude,
                Altitude.HasValue ? string.Format(CultureInfo.InvariantCulture, ", {0}", Altitude) : string.Empty);
        }
    }
}
