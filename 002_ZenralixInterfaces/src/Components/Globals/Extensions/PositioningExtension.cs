/*
 * Geographic math on longitude and latitude in degrees. It covers point-to-point distances, moving
 * a position by a distance north, east, south or west, and great-circle midpoints. The two
 * DeterminingDistances overloads that take raw degrees get a haversine central angle and scale it
 * by a radius that depends on direction. The private ToRadians and ToDegrees helpers serve the
 * offset and midpoint methods.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Zenralix.Interfaces.Components.Globals.Extensions
{
    [ExcludeFromCodeCoverage]
    public static class PositioningExtension
    {
        private const int EarthRadius = 6378137;
        private const int LongitudeConstant = 111320;
        private const int LatitudeConstant = 110540;

        /// <summary>
        /// This is called as an extension on the start longitude, with longitude before latitude,
        /// and the result is in the unit of EarthRadius.
        /// </summary>
        public static double DeterminingDistances(
            this double startLongitude,
            double startLatitude,
            double endLongitude,
            double endLatitude)
        {
            double angl = 0.017453292519943295;
            double radius = EarthRadius; 
            double e2 = 0.006739496742337d; 			
            double deltaLongitude = (startLongitude - endLongitude) * angl; 
            double deltaLatitude = (startLatitude - endLatitude) * angl;
            double z = (startLatitude + endLatitude) / 2 * angl; 
            // Identical points return 0 early, because d would be 0 and the azimuth step divides
            // by Math.Sin(d).
            if ((Math.Abs(deltaLongitude) < double.Epsilon) && (Math.Abs(deltaLatitude) < double.Epsilon)) 
            {
                return 0;
            }

            double ksi = 1 - (e2 * Math.Pow(Math.Sin(z), 2.0)); 			
            double m1 = ((radius * (1 - e2)) / Math.Pow(ksi, 1.5)); 				
            double nu = (radius / Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(z), 2.0))); 
            // The haversine form gives the central angle d in radians; degrees are scaled by angl
            // before each trig call.
            double d = Math.Sqrt(Math.Pow(Math.Sin(deltaLatitude / 2), 2.0) 
                                 + Math.Cos(endLatitude * angl) * Math.Cos(startLatitude * angl)
                                 * Math.Pow(Math.Sin(deltaLongitude / 2), 2.0)); 
            d = 2 * Math.Asin(d); 		
            // Asin keeps the azimuth within ±90°, which is enough here because m2 uses only its
            // squared sine and cosine.
            double azimuthFromStartToEnd = Math.Cos(endLatitude * angl) * Math.Sin(deltaLongitude) * 1 / Math.Sin(d); 
            azimuthFromStartToEnd = Math.Asin(azimuthFromStartToEnd); 	
            // m2 blends m1 and nu by azimuth: at azimuth 0 it equals m1 and at 90° it equals nu.
            // The angle times m2 gives the distance.
            double m2 = (m1 * nu) / (m1 * Math.Pow(Math.Sin(azimuthFromStartToEnd), 2.0) 
                                     + nu * Math.Pow(Math.Cos(azimuthFromStartToEnd), 2.0)); 			
            d *= m2;
            return d;		
        }

        /// <summary>
        /// Follows the same steps, with the same constants, as the four-argument overload.
        /// </summary>
        public static double DeterminingDistances(
            double startLongitude,
            double startLatitude,
            double startAltitude,
            double endLongitude,
            double endLatitude,
            double endAltitude)
        {
            double angl = 0.017453292519943295;
            double radius = EarthRadius; 
            double e2 = 0.006739496742337d; 			
            double deltaLongitude = (startLongitude - endLongitude) * angl; 
            double deltaLatitude = (startLatitude - endLatitude) * angl;
            double z = (startLatitude + endLatitude) / 2 * angl; 
            if ((Math.Abs(deltaLongitude) < double.Epsilon) && (Math.Abs(deltaLatitude) < double.Epsilon)) 
            {
                return 0;
            }

            double ksi = 1 - (e2 * Math.Pow(Math.Sin(z), 2.0)); 			
            double m1 = ((radius * (1 - e2)) / Math.Pow(ksi, 1.5)); 					
            double nu = (radius / Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(z), 2.0))); 
            double d = Math.Sqrt(Math.Pow(Math.Sin(deltaLatitude / 2), 2.0) 
                                 + Math.Cos(endLatitude * angl) * Math.Cos(startLatitude * angl) 
                                 * Math.Pow(Math.Sin(deltaLongitude / 2), 2.0)); 
            d = 2 * Math.Asin(d); 
            double azimuthFromStartToEnd = Math.Cos(endLatitude * angl) * Math.Sin(deltaLongitude) * 1 / Math.Sin(d); 
            azimuthFromStartToEnd = Math.Asin(azimuthFromStartToEnd); 	
            double m2 = (m1 * nu) / (m1 * Math.Pow(Math.Sin(azimuthFromStartToEnd), 2.0) 
                                     + nu * Math.Pow(Math.Cos(azimuthFromStartToEnd), 2.0)); 			
            d *= m2;
            return d;		
        }

        /// <summary>
        /// Spherical law of cosines on the two latitudes and the longitude difference.
        /// </summary>
        public static double DeterminingDistances(Coordinates start, Coordinates end)
        {
            double startLat = (Math.PI * start.Latitude) / 180;
            double endLat = (Math.PI * end.Latitude) / 180; 
            double deltaLongitude = start.Longitude - end.Longitude;
            double deltaLat = (Math.PI * deltaLongitude) / 180;
            // The argument is clamped to [-1, 1]: for nearly identical points rounding can push it
            // slightly above 1, where Acos would give NaN.
            var distance = Math.Acos(Math.Min(1.0, Math.Max(-1.0, Math.Sin(startLat) 
                                     * Math.Sin(endLat) + Math.Cos(startLat) 
                                     * Math.Cos(endLat) * Math.Cos(deltaLat))));   
            // The angle is converted to degrees and multiplied by fixed factors, so one degree
            // gives about 111,189.
            distance = ((distance * 180) / Math.PI) * 60 * 1.1515f * 1.609344f * 1000;
            return distance; 
        }

        public static double HaversineDistanceInMeters(Coordinates start, Coordinates end)
        {
            var startLat = (Math.PI * start.Latitude) / 180;
            var endLat = (Math.PI * start.Longitude) / 180;
            var endLong = (Math.PI * end.Latitude) / 180;
            var startLong = (Math.PI * end.Longitude) / 180 - endLat;
            var deltaLat = endLong - startLat;
            var a
                = Math.Sin(deltaLat / 2) * Math.Sin(deltaLat / 2) 
                  + Math.Cos(startLat) * Math.Sin(startLong / 2) 
                  * Math.Sin(startLong / 2) * Math.Cos(endLong);
            var c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            var distance = 6371 * c * 1000;
            return distance;
        }

        /// <summary>
        /// shift / EarthRadius is an angle in radians, so a shift of 6,378,137 gives about 57.3
        /// degrees.
        /// </summary>
        public static double ShiftLatitude(this double longitude, double latitude, int shift)
        {
            var shiftLatitude = shift * 1d / EarthRadius;
            return shiftLatitude * 180 / Math.PI;
        }

        public static double ShiftLongitude(this double longitude, double latitude, int shift)
        {
            // Dividing by the radius times cos(latitude) enlarges the result away from the
            // equator; at 60° the same shift gives twice the degrees.
            var shiftLongitude = shift / (EarthRadius * Math.Cos(Math.PI * latitude / 180.0));
            return shiftLongitude * 180 / Math.PI;
        }

        public static double GetNorthLatitude(double distance, double latitude)
        {
            // distance / LatitudeConstant is in degrees, so a distance of 110,540 moves exactly
            // one degree north.
            return latitude + (distance / LatitudeConstant);
        }

        public static double GetEastLongitude(double distance, double latitude, double longitude)
        {
            // Degrees per unit distance grow as 1/cos(latitude): at 60° a distance of 55,660 moves
            // one degree east.
            return longitude + (distance / (LongitudeConstant * Math.Cos(latitude.ToRadians())));
        }

        /// <summary>
        /// Mirrors GetNorthLatitude with the sign reversed.
        /// </summary>
        public static double GetSouthLatitude(double distance, double latitude)
        {
            return latitude - (distance / LatitudeConstant);
        }

        /// <summary>
        /// Mirrors GetEastLongitude with the sign reversed.
        /// </summary>
        public static double GetWestLongitude(double distance, double latitude, double longitude)
        {
            return longitude - (distance / (LongitudeConstant * Math.Cos(latitude.ToRadians())));
        }

        /// <summary>
        /// Returns the great-circle midpoint as a two-element array with longitude first.
        /// </summary>
        public static double[] DeterminingMidpoint(
            double startLongitude, 
            double startLatitude, 
            double endLongitude, 
            double endLatitude)
        {
            double differenceLongitude = ToRadians(endLongitude - startLongitude);
            double startLat = ToRadians(startLatitude);
            double endLat = ToRadians(endLatitude);
            double startLong = ToRadians(startLongitude);
            // The two products are the end point's components along and across the start
            // meridian's plane, and both atan2 calls use them.
            double endLongitudeRadians = Math.Cos(endLat) * Math.Cos(differenceLongitude);
            double endLatitudeRadians = Math.Cos(endLat) * Math.Sin(differenceLongitude);
            double latitude = Math.Atan2(
                Math.Sin(startLat) + Math.Sin(endLat), 
                Math.Sqrt((Math.Cos(startLat) + endLongitudeRadians)
                    * (Math.Cos(startLat) + endLongitudeRadians) + endLatitudeRadians * endLatitudeRadians)); 

            // Start (0, 0) and end (90, 0) give products 0 and 1, latitude atan2(0, √2) = 0 and
            // longitude atan2(1, 1), which is 45°.
            double longitude = startLong + Math.Atan2(endLatitudeRadians, Math.Cos(startLat) + endLongitudeRadians);
            longitude = ToDegrees(longitude);
            latitude = ToDegrees(latitude); 

            return new[] { longitude, latitude };
        }   

        public static Coordinates DeterminingMidpoint(Coordinates start, Coordinates end)
        {
            // point holds longitude at index 0 and latitude at index 1, so they reach Coordinates
            // in reverse order.
            var point = DeterminingMidpoint(start.Longitude, start.Latitude, end.Longitude, end.Latitude);
            return new Coordinates(point[1], point[0]);
        }

        private static double ToRadians(this double val)
        {
            return (Math.PI / 180) * val;
        }

        private static double ToDegrees(this double val)
        {
            return val / (Math.PI / 180);
        }
    }
}
