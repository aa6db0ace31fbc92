/*
 * Turns a GeoJsonPoint or GeoJsonPolyline into the matching GeoJSON.Net geometry, Point or
 * LineString, with no feature properties attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;

public static class GeoJsonElementHelper
{
    public static IGeometryObject CreateFeatureGeometry(GeoJsonElement? geoJsonElement)
    {
        switch (geoJsonElement)
        {
            case GeoJsonPoint point:
                return CreatePointGeometry(point.Coordinates);
            case GeoJsonPolyline polyline:
                return CreateLineStringGeometry(polyline.Points);
        }

        // Any other non-null element subtype ends here.
        throw new ArgumentException($"Not supported IGeoJsonElement type {geoJsonElement.GetType()}");
    }

    private static Point CreatePointGeometry(Coordinates coordinates)
    {
        // Position takes latitude first and stores both axes; GeoJSON output writes longitude
        // first.
        return new Point(new Position(coordinates.Latitude, coordinates.Longitude));
    }

    private static LineString CreateLineStringGeometry(IList<Coordinates> points)
    {
        // Vertices keep their list order, and a null Points list throws inside Select.
        return new LineString(points.Select(x => new Position(x.Latitude, x.Longitude)));
    }
}
