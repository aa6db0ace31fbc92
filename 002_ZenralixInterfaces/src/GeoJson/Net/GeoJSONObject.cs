/*
 * A base GeoJSON object has its type, a CRS, and a settable BoundingBoxes array. The type enum has
 * nine members, from Point, which is 0, to FeatureCollection.
 */
using GeoJson.Net.CoordinateReferenceSystem;

namespace GeoJson.Net
{
    public interface IGeoJSONObject
    {
        GeoJson.Net.GeoJSONObjectType Type { get; }

        ICRSObject CRS { get; }

        double[] BoundingBoxes { get; set; }
    }

    public enum GeoJSONObjectType
    {
        Point,

        MultiPoint,

        LineString,

        MultiLineString,

        Polygon,

        MultiPolygon,

        GeometryCollection,

        Feature,

        FeatureCollection
    }
}
