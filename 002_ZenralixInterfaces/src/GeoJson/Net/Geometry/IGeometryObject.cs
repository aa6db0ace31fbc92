/*
 * Any geometry reports its kind through a GeoJSONObjectType Type property.
 */
using GeoJson.Net;

namespace GeoJson.Net.Geometry
{
    public interface IGeometryObject
    {
        GeoJSONObjectType Type { get; }
    }
}
