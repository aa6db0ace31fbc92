/*
 * Response to an associate call. The stored geo record is wrapped under a single "data" key. The
 * inner object echoes the coordinates, its own id, the custom object, field and record ids and two
 * timestamps.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams
{
    [DataContract]
    public class AssociateResponse
    {
        private const string KeyData = "data";

        [DataMember(Name = KeyData)]
        public AssociateResponseData Data { get; set; }
    }

    [DataContract]
    public class AssociateResponseData
    {
        private const string KeyCoordinates = "coordinates";
        private const string KeyCreatedAt = "created_at";
        private const string KeyCustomObjectId = "custom_object_id";
        private const string KeyFieldId = "field_id";
        private const string KeyId = "id";
        private const string KeyRecordId = "record_id";
        private const string KeyUpdatedAt = "updated_at";

        [DataMember(Name = KeyCoordinates)]
        public string Coordinates { get; set; }

        /// <summary>
        /// CreatedAt and UpdatedAt stay as the raw strings from the response. Nothing here parses
        /// them into dates.
        /// </summary>
        [DataMember(Name = KeyCreatedAt)]
        public string CreatedAt { get; set; }

        [DataMember(Name = KeyCustomObjectId)]
        public int CustomObjectId { get; set; }

        [DataMember(Name = KeyFieldId)]
        public int FieldId { get; set; }

        /// <summary>
        /// Id is the geo record's own identifier, separate from RecordId, which is the record it is
        /// attached to.
        /// </summary>
        [DataMember(Name = KeyId)]
        public int Id { get; set; }

        [DataMember(Name = KeyRecordId)]
        public int RecordId { get; set; }

        [DataMember(Name = KeyUpdatedAt)]
        public string UpdatedAt { get; set; }
    }
}
