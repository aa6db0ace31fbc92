/*
 * Mutable struct holding altitude, longitude and latitude, each paired with an int id, plus an int
 * Shift. As a struct it is copied on assignment, so changing a copy leaves the original unchanged.
 */
#nullable enable

namespace Zenralix.Interfaces.Presenters.Common.Helpers.PresentersLocationHelpers.Beans
{
    public struct LocationConditionData
    {
        public double Altitude { get; set; }
        public int AltitudeId { get; set; }
        public double Longitude { get; set; }
        public int LongitudeId { get; set; }
        public double Latitude { get; set; }
        public int LatitudeId { get; set; }
        public int Shift { get; set; }
    }
}
