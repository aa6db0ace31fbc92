/*
 * A stored geo element piece, with its coordinates, GeoJSON text and timestamps all kept as raw
 * strings.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams
{
    [DataContract]
    public struct GeoElementPieceResponse
    {
        private const string KeyCoordinates = "coordinates";
        private const string KeyCreatedAt = "created_at";
        private const string KeyCustomObjectId = "custom_object_id";
        private const string KeyFieldId = "field_id";
        private const string KeyGeoJson = "geo_json";
        private const string KeyId = "id";
        private const string KeyRecordId = "record_id";
        private const string KeyUpdatedAt = "updated_at";
        private const string KeyCid = "cid";

        [DataMember(Name = KeyCoordinates)]
        public string? Coordinates { get; set; }

        /// <summary>
        /// CreatedAt and UpdatedAt are not parsed into dates, so callers must handle their format
        /// themselves.
        /// </summary>
        [DataMember(Name = KeyCreatedAt)]
        public string? CreatedAt { get; set; }

        [DataMember(Name = KeyCustomObjectId)]
        public int? CustomObjectId { get; set; }

        [DataMember(Name = KeyFieldId)]
        public int? FieldId { get; set; }

        [DataMember(Name = KeyGeoJson)]
        public string? GeoJson { get; set; }

        /// <summary>
        /// Id is the only non-nullable member, so a missing "id" reads as 0 while any other missing
        /// member reads as null.
        /// </summary>
        [DataMember(Name = KeyId)]
        public int Id { get; set; }

        [DataMember(Name = KeyRecordId)]
        public int? RecordId { get; set; }

        [DataMember(Name = KeyUpdatedAt)]
        public string? UpdatedAt { get; set; }

        /// <summary>
        /// Uses the same "cid" key as GeoElementPieceRequest, but here the value is nullable.
        /// </summary>
        [DataMember(Name = KeyCid)]
        public int? Cid { get; set; }
    }
}
