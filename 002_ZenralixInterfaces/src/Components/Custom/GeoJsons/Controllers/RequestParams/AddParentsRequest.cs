/*
 * Two data-contract structs with integer ids for a request that attaches parent records to child
 * records. The private constants set the snake_case JSON keys, so renaming a constant changes the
 * wire format and renaming a property does not.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams
{
    [DataContract]
    public struct AddParentsRequest
    {
        private const string KeyDataId = "data_id";
        /// <summary>
        /// The child-to-parents data travels as a raw, nullable JSON string, so the caller
        /// serializes it before setting this member.
        /// </summary>
        private const string KeyChildParentsDataJson = "child_parents_data_json";

        [DataMember(Name = KeyDataId)]
        public int DataId { get; set; }

        [DataMember(Name = KeyChildParentsDataJson)]
        public string? ChildParentsDataJson { get; set; }
    }

    [DataContract]
    public struct ChildParents
    {
        private const string KeyDataId = "data_id";
        private const string KeyParentsIds = "parents_ids";

        [DataMember(Name = KeyDataId)]
        public int DataId { get; set; }

        [DataMember(Name = KeyParentsIds)]
        public int[] ParentsIds { get; set; }
    }
}
