/*
 * One piece of a geo element: coordinates as a string, an id under "cid", and a parent data id
 * that is null when the payload omits it.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams;

[DataContract]
public struct GeoElementPieceRequest
{
    private const string KeyParentDataId = "parent_data_id";
    private const string KeyCoordinates = "coordinates";
    private const string KeyDataId = "cid";

    [DataMember(Name = KeyParentDataId)]
    public int? ParentDataId { get; set; }

    [DataMember(Name = KeyCoordinates)]
    public string? Coordinates { get; set; }

    [DataMember(Name = KeyDataId)]
    public int Cid { get; set; }
}
