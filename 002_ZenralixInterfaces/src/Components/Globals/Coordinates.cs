using System.Globalization;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.Globals
{
    /// <summary>
    /// A latitude/longitude pair in degrees, latitude first. A value type: callers keep it in
    /// Coordinates? fields (HasValue/Value) and use default(Coordinates) for "not given".
    /// </summary>
    public readonly struct Coordinates
    {
        public Coordinates(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>
        /// Great-circle distance to other in metres (haversine, mean earth radius 6371 km).
        /// </summary>
        public double HaversineDistanceInMeters(Coordinates other)
        {
            return PositioningExtension.HaversineDistanceInMeters(this, other);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", Latitude, Longitude);
        }
    }
}
