/*
 * A position has a required latitude and longitude and a nullable altitude.
 */
namespace GeoJson.Net.Geometry
{
    public interface IPosition
    {
        double? Altitude { get; }

        double Latitude { get; }

        double Longitude { get; }
    }
}
