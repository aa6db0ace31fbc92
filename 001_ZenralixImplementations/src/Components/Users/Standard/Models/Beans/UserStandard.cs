using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Users.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Users.Models.Beans;

namespace Zenralix.Implementations.Components.Users.Standard.Models.Beans;

/// <summary>
/// A user of the server's list; the JSON names come from the DataMember attributes of IUser.
/// </summary>
[DataContract]
public class UserStandard : IUser
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Surname { get; set; }
    public string Email { get; set; }
    public IList<Workgroup> WorkGroups { get; set; }
    public Role Role { get; set; }

    public UserStandard()
    {
    }

    public UserStandard(UserDto dto)
    {
        Id = dto.Id;
        Name = dto.Name;
        Surname = dto.Surname;
        Email = dto.Email;
        // A null column becomes the JSON "null", which deserializes to null. Passing null itself
        // would throw.
        WorkGroups = JsonConvert.DeserializeObject<List<Workgroup>>(dto.WorkGroups ?? "null");
        Role = JsonConvert.DeserializeObject<Role>(dto.Role ?? "null");
    }
}
