/*
 * Converts the four supported IGeoElement kinds, which are free and associated points and lines,
 * into GeoJSON coordinates. GetCoordinates returns raw arrays and CreateFeatureGeometry returns
 * GeoJSON.Net geometry objects. A point becomes one position and a line becomes a sequence of
 * positions. Any other IGeoElement implementation throws ArgumentException. Each method switches
 * on the type by itself, so a new element kind must be added to every switch.
 */
using GeoJson.Net.Geometry;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Models;

public static class GeoElementHelper
{
    /// <summary>
    /// The result is typed object because points give a double[] and lines a double[][]. For
    /// example, a point at latitude 55.75 and longitude 37.62 gives [37.62, 55.75], with longitude
    /// first as GeoJSON orders positions.
    /// </summary>
    public static object GetCoordinates(IGeoElement geoElement) => geoElement switch
    {
        FreePoint freePoint => GetPointGeometryCoordinates(freePoint),
        AssociatedPoint associatedPoint => GetPointGeometryCoordinates(associatedPoint),
        FreeLine freeLine => GetLineGeometryCoordinates(freeLine),
        AssociatedLine associatedLine => GetLineGeometryCoordinates(associatedLine),
        _ => throw new ArgumentException($"Not supported IGeoElement type {geoElement.GetType()}")
    };

    public static IGeometryObject CreateFeatureGeometry(IGeoElement geoElement) => geoElement switch
    {
        FreePoint freePoint => CreatePointGeometry(freePoint.Coordinates),
        AssociatedPoint associatedPoint => CreatePointGeometry(associatedPoint.Coordinates),
        FreeLine freeLine => CreateLineStringGeometry(freeLine.Points),
        AssociatedLine associatedLine => CreateLineStringGeometry(associatedLine.Points),
        _ => throw new ArgumentException($"Not supported IGeoElement type {geoElement.GetType()}")
    };

    /// <summary>
    /// Each point becomes a [longitude, latitude] pair, and the pairs keep the order of the input
    /// list.
    /// </summary>
    public static LineString CreateLineStringGeometry(IList<Coordinates> points) => new(points.Select(x => new [] { x.Longitude, x.Latitude }));

    /// <exception cref="ArgumentException">freeElement type not supported</exception>
    private static double[] GetPointGeometryCoordinates(IGeoElement freeElement) => freeElement switch
    {
        FreePoint freePoint => new [] { freePoint.Coordinates.Longitude, freePoint.Coordinates.Latitude },
        AssociatedPoint associatedPoint => new [] { associatedPoint.Coordinates.Longitude, associatedPoint.Coordinates.Latitude },
        _ => throw new ArgumentException($"Not supported IGeoElement type {freeElement.GetType()}")
    };

    /// <exception cref="ArgumentException">freeElement type not supported</exception>
    private static double[][] GetLineGeometryCoordinates(IGeoElement geoElement) => geoElement switch
    {
        FreeLine freeLine => freeLine.Points.Select(x => new double[] { x.Longitude, x.Latitude }).ToArray(),
        AssociatedLine associatedLine => associatedLine.Points.Select(x => new double[] { x.Longitude, x.Latitude }).ToArray(),
        _ => throw new ArgumentException($"Not supported IGeoElement type {geoElement.GetType()}")
    };

    /// <summary>
    /// The Position constructor takes latitude first, so the arguments go in that order here, even
    /// though the raw arrays above put longitude first.
    /// </summary>
    private static Point CreatePointGeometry(Coordinates coordinates) => new (new Position(coordinates.Latitude, coordinates.Longitude));
}
