/*
 * Coordinate reference system kinds. Their EnumMember values give the lowercase names used when
 * the enum is serialised.
 */
using System.Runtime.Serialization;

namespace GeoJson.Net.CoordinateReferenceSystem
{
    public interface ICRSObject
    {
        CRSType Type { get; }
    }
    public enum CRSType
    {
        [EnumMember(Value = "unspecified")]
        Unspecified,

        [EnumMember(Value = "name")]
        Name,

        [EnumMember(Value = "link")]
        Link
    }
}
