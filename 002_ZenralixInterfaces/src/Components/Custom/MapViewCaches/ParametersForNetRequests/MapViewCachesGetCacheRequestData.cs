using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.MapViewCaches.ParametersForNetRequests
{
    /// <summary>
    /// Struct, so copies are independent and an unset View is simply null.
    /// </summary>
    [DataContract]
    public struct GetCacheRequestData
    {
        private const string KeyCoId = "co_id";
        private const string KeyEmbeddedTo = "embedded_to";
        private const string KeyAppearanceId = "appearance_id";
        private const string KeyView = "view";
        /// <summary>
        /// Custom object id; required param
        /// </summary> 
        [DataMember(Name = KeyCoId)]
        public int CoId { get; set; }

        /// <summary>
        /// Needed if you are cacheing view from embedded field; not required param
        /// </summary>
        [DataMember(Name = KeyEmbeddedTo)]
        public EmbeddedToRequestData? EmbeddedTo { get; set; }

        /// <summary>
        /// Needed if you are cacheing view from embedded field; not required param
        /// </summary>
        [DataMember(Name = KeyAppearanceId)]
        public int? AppearanceId { get; set; }

        /// <summary>
        /// View data; required param
        /// </summary>
        [DataMember(Name = KeyView)]
        public ViewRequestData View { get; set; }
    }

    /// <summary>
    /// Names the record that holds the embedded field; both members are needed when this is sent.
    /// </summary>
    [DataContract]
    public class EmbeddedToRequestData
    {
        private const string KeyModel = "model";
        private const string KeyRecordId = "record_id";
        /// <summary>
        /// Needed if you are cacheing view from embedded field; required
        /// </summary>
        [DataMember(Name = KeyModel)]
        public string Model { get; set; }

        /// <summary>
        /// Needed if you are cacheing view from embedded field; required
        /// </summary> 
        [DataMember(Name = KeyRecordId)]
        public int RecordId { get; set; }
    }

    /// <summary>
    /// Identifies the view by alias and id; Type is a free string.
    /// </summary>
    [DataContract]
    public class ViewRequestData
    {
        private const string KeyAlias = "alias";
        private const string KeyId = "id";
        private const string KeyType = "type";
        /// <summary>
        /// View api alias
        /// </summary>
        [DataMember(Name = KeyAlias)]
        public string Alias { get; set; }

        /// <summary>
        /// View id
        /// </summary>
        [DataMember(Name = KeyId)]
        public int Id { get; set; }

        /// <summary>
        /// View type: list, map
        /// </summary>
        [DataMember(Name = KeyType)]
        public string Type { get; set; }
    }
}
