/*
 * Read-only base for templates deserialized from the keys id, hash, type and objects. Subclasses
 * can set the protected fields, while other code can only read them. The key names are public
 * constants, so other code can use the same wire names.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

using Zenralix.Interfaces.Components.Beans.FlexObjects;

namespace Zenralix.Interfaces.Components.Templates.Models
{
    [DataContract]
    public abstract class Template
    {
        public const string KeyId = "id";
        public const string KeyHash = "hash";
        public const string KeyType = "type";
        public const string KeyObjects = "objects";

        [DataMember(Name = KeyId)]
        protected int _id;

        [DataMember(Name = KeyHash)]
        protected string _hash;

        [DataMember(Name = KeyType)]
        protected string _type;

        [DataMember(Name = KeyObjects)]
        protected List<FlexBase> _content;

        public int Id => _id;

        public string Hash => _hash;

        public string Type => _type;

        public List<FlexBase> Content => _content;
    }
}
