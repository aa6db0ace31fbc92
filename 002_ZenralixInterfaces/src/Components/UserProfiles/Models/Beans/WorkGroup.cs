/*
 * Read-only work group with an id, name and alias from matching keys. It keeps default reference
 * equality, so in UserProfileData's HashSet two groups with the same id remain separate entries.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.UserProfiles.Models.Beans
{
    [DataContract]
    public class WorkGroup
    {
        private const string KeyId = "id";
        private const string KeyName = "name";
        private const string KeyAlias = "alias";

        [DataMember(Name = KeyId)]
        protected int _id;
        
        [DataMember(Name = KeyName)]
        protected string _name;
        
        [DataMember(Name = KeyAlias)]
        protected string _alias;

        public int Id => _id;
        
        public string Name => _name;
        
        public string Alias => _alias;
    }
}
