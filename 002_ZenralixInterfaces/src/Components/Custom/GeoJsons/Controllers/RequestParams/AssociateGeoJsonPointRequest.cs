/*
 * Request body that associates a point geometry with a record. It uses the same keys as the line
 * request but has no end-point ids and allows several parents. Each JSON key comes from a private
 * constant.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams
{
    [DataContract]
    public class AssociateGeoJsonPointRequest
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

        [DataMember(Name = KeyGeoJsonId)]
        public int GeoJsonId { get; set; }

        [DataMember(Name = KeyCoordinates)]
        public string Coordinates { get; set; }

        [DataMember(Name = KeyAssociatedCoId)]
        public int AssociatedCoId { get; set; }

        [DataMember(Name = KeyAssociatedCiId)]
        public int AssociatedCiId { get; set; }

        [DataMember(Name = KeyFieldId)]
        public int? FieldId { get; set; }

        /// <summary>
        /// Unlike the line request, this member is an int array, although its key is still the
        /// singular parent_data_id. One request can name any number of parent data ids. An unset
        /// array is null.
        /// </summary>
        [DataMember(Name = KeyParentDataId)]
        public int[] ParentsDataId { get; set; }

        [DataMember(Name = KeyCurrentDataId)]
        public int? CurrentDataId { get; set; }

        [DataMember(Name = KeyParentCoId)]
        public int? ParentCoId { get; set; }

        [DataMember(Name = KeyParentCiId)]
        public int? ParentCiId { get; set; }

        [DataMember(Name = KeyForce)]
        public bool Force { get; set; }
    }
}
