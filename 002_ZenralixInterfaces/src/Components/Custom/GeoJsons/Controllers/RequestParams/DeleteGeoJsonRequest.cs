/*
 * Delete request naming one data id and the parent data ids it sits under; ParentDataIds stays
 * null unless it is set or deserialized.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams;

[DataContract]
public class DeleteGeoJsonRequest
{
    private const string KeyDataId = "data_id";
    private const string KeyParentDataIds = "parent_data_ids";

    [DataMember(Name = KeyDataId)]
    public int DataId { get; set; }

    [DataMember(Name = KeyParentDataIds)]
    public int[] ParentDataIds { get; set; } = null!;
}
