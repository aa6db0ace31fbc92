/*
 * Request body that names three records by integer id: the data record, a point and a segment.
 * Every member is a non-nullable int, so any id left unset goes out as 0.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams
{
    [DataContract]
    public struct BreakRequest
    {
        private const string KeyDataId = "data_id";

        private const string KeyPointDataId = "point_data_id";

        private const string KeySegmentDataId = "segment_data_id";

        [DataMember(Name = KeyDataId)]
        public int DataId { get; set; }

        [DataMember(Name = KeyPointDataId)]
        public int PointDataId { get; set; }

        [DataMember(Name = KeySegmentDataId)]
        public int SegmentDataId { get; set; }
    }
}
