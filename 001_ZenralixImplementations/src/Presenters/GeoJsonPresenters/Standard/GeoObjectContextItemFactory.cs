/*
 * Builds the context item shown for a GeoJSON point or polyline, made of a type, a display text
 * and a hint. A point's text is its latitude and longitude, and its hint is its name. A link
 * polyline shows its name as text. Any other polyline shows its total length in meters and its
 * point count as text, with its name as hint.
 */
using GeoJson.Net;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

namespace Zenralix.Implementations.Presenters.GeoJsonPresenters.Standard
{
    public static class GeoObjectContextItemFactory
    {
        public static GeoObjectContextItem Create(GeoObject geoObject)
        {
            // Every object that is not a GeoPoint is typed as LineString, including objects that
            // GetText and GetHint treat as unknown.
            return new GeoObjectContextItem
            {
                Type = geoObject is GeoPoint ? GeoJSONObjectType.Point : GeoJSONObjectType.LineString,
                Text = GetText(geoObject),
                Hint = GetHint(geoObject)
            };
        }
        
        
        private static string GetText(GeoObject geoObject)
        {
            switch (geoObject)
            {
                case GeoPoint point:
                {
                    return $"{point.Coordinates.Latitude.ToDoubleString()}, {point.Coordinates.Longitude.ToDoubleString()}";
                }
                case GeoPolyline polyline:
                {
                    return polyline.IsLink ? polyline.Name : $"{CalcPolylineLength(polyline)} m, {polyline.Coordinates.Count} points";
                }
                default:
                {
                    return string.Empty;
                }
            }
        }
        
        
        /// <summary>
        /// Sums the haversine distances between consecutive coordinates, so fewer than two points
        /// leave the loop unrun and give a length of 0. For example, legs of 100.004 m and 52.3 m
        /// sum to 152.304, which rounds to 152.3 and is shown as "152.3 m, 3 points".
        /// </summary>
        private static double CalcPolylineLength(GeoPolyline polyline)
        {
            var result = 0.0D;

            for (var index = 1; index < polyline.Coordinates.Count; index++)
            {
                var previousPoint = polyline.Coordinates[index - 1];
                var point = polyline.Coordinates[index];

                result += previousPoint.HaversineDistanceInMeters(point);
            }

            return Math.Round(result, 2);
        }

        
        private static string GetHint(GeoObject geoObject)
        {
            switch (geoObject)
            {
                case GeoPoint point:
                {
                    return point.Name;
                }
                case GeoPolyline polyline:
                {
                    // A link's name is already used as its Text, so its hint stays empty.
                    return polyline.IsLink ? string.Empty : polyline.Name;
                }
                default:
                {
                    return string.Empty;
                }
            }
        }
    }
}
