/*
 * Read-only region with an id and a name, read from the keys id and name. The fields are
 * protected, so only subclasses or deserialization set them.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.UserProfiles.Models.Beans
{
    [DataContract]
    public class UserRegion
    {
        private const string KeyId = "id";
        private const string KeyName = "name";

        [DataMember(Name = KeyId)]
        protected int _id;
        
        [DataMember(Name = KeyName)]
        protected string _name;

        public int Id => _id;

        public string Name => _name;
    }
}
