/*
 * Settable role with an id and a name, serialized through its auto-properties rather than through
 * backing fields.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Users.Models.Beans
{
    [DataContract]
    public class Role
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }
        
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
