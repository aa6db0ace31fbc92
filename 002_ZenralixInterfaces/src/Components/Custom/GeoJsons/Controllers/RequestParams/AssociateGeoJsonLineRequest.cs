/*
 * Request body that associates a line geometry with a record. It carries the geo-object id,
 * coordinates as text, the associated CoId and CiId, optional field, data and parent ids, a force
 * flag and the ids of the records holding the two end points. Each member's JSON key comes from
 * the matching private constant.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams
{
    [DataContract]
    public class AssociateGeoJsonLineRequest
    {
        private const string KeyGeoJsonId = "geo_json_id";
        private const string KeyCoordinates = "coordinates";
        private const string KeyAssociatedCoId = "associated_co_id";
        private const string KeyAssociatedCiId = "associated_ci_id";
        private const string KeyFieldId = "field_id";
        private const string KeyParentDataId = "parent_data_id";
        private const string KeyCurrentDataId = "current_data_id";
        private const string KeyParentCoId = "parent_co_id";
        private const string KeyParentCiId = "parent_ci_id";
        private const string KeyForce = "force";
        /// <summary>
        /// The wire keys end in geo_json_id while the properties are named PointADataId and
        /// PointBDataId, so renaming either property leaves the JSON unchanged.
        /// </summary>
        private const string KeyPointAGeoJsonId = "point_a_geo_json_id";
        private const string KeyPointBGeoJsonId = "point_b_geo_json_id";

        [DataMember(Name = KeyGeoJsonId)]
        public int GeoJsonId { get; set; }

        /// <summary>
        /// Coordinates are sent as one preformatted string, not as numeric arrays.
        /// </summary>
        [DataMember(Name = KeyCoordinates)]
        public string Coordinates { get; set; }

        [DataMember(Name = KeyAssociatedCoId)]
        public int AssociatedCoId { get; set; }

        [DataMember(Name = KeyAssociatedCiId)]
        public int AssociatedCiId { get; set; }

        /// <summary>
        /// Nullable members let a missing value stay apart from zero. GeoJsonId, AssociatedCoId and
        /// AssociatedCiId are plain ints and hold 0 until set.
        /// </summary>
        [DataMember(Name = KeyFieldId)]
        public int? FieldId { get; set; }

        [DataMember(Name = KeyParentDataId)]
        public int? ParentDataId { get; set; }

        [DataMember(Name = KeyCurrentDataId)]
        public int? CurrentDataId { get; set; }

        [DataMember(Name = KeyParentCoId)]
        public int? ParentCoId { get; set; }

        [DataMember(Name = KeyParentCiId)]
        public int? ParentCiId { get; set; }

        [DataMember(Name = KeyForce)]
        public bool Force { get; set; }

        /// <summary>
        /// Идентификатор записи, содержащей координату точки А.
        /// </summary>
        [DataMember(Name = KeyPointAGeoJsonId)]
        public int? PointADataId { get; set; }

        /// <summary>
        /// Идентификатор записи, содержащей координату точки Б.
        /// </summary>
        [DataMember(Name = KeyPointBGeoJsonId)]
        public int? PointBDataId { get; set; }
    }
}
