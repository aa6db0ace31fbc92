/*
 * Merge request with a data id, a point data id and a list of segment data ids; in a default
 * struct SegmentDataIds is null.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams;

[DataContract]
public struct MergeRequest
{
    private const string KeyDataId = "data_id";
    private const string KeyPointDataId = "point_data_id";
    private const string KeySegmentDataIds = "segment_data_ids";

    [DataMember(Name = KeyDataId)]
    public int DataId { get; set; }

    [DataMember(Name = KeyPointDataId)]
    public int PointDataId { get; set; }

    [DataMember(Name = KeySegmentDataIds)]
    public int[] SegmentDataIds { get; set; }
}
