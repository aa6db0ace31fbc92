/*
 * Request body that pairs a target data id with a whole collection passed as one JSON string under
 * collection_json. The struct neither parses nor checks that string.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams
{
    [DataContract]
    public struct BulkCreateRequest
    {
        private const string KeyDataId = "data_id";
        private const string KeyCollectionJson = "collection_json";

        [DataMember(Name = KeyDataId)]
        public int DataId { get; set; }

        [DataMember(Name = KeyCollectionJson)]
        public string CollectionJson { get; set; }
    }
}
