/*
 * Shape of a user record whose properties carry DataMember names, so serialized data uses
 * lowercase keys: id, name, surname, email, workgroups and role. Each property is read-write.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Users.Models.Beans
{
    public interface IUser
    {
        [DataMember(Name = "id")]
        int Id { get; set; }

        [DataMember(Name = "name")]
        string Name { get; set; }

        [DataMember(Name = "surname")]
        string Surname { get; set; }

        [DataMember(Name = "email")]
        string Email { get; set; }

        /// <summary>
        /// Serialized under the key "workgroups", which differs in casing from the property name
        /// WorkGroups.
        /// </summary>
        [DataMember(Name = "workgroups")]
        IList<Workgroup> WorkGroups { get; set; }

        [DataMember(Name = "role")]
        Role Role { get; set; }
    }
}
