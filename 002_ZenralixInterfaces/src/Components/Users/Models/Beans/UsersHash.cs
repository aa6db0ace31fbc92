/*
 * Holds a single hash string read from the key hash and exposes it read-only.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Users.Models.Beans
{
    [DataContract]
    public class UsersHash
    {
        private const string KeyHash = "hash";
        
        [DataMember(Name = KeyHash)]
        protected string _hash;
        
        public string Hash => _hash;
    }
}
