/*
 * Row type for the privilege table. The privilege is kept as compact JSON text, and CoId with
 * UserId form a two-column index named PrKey.
 */
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;
using Zenralix.Interfaces.Components.DbManager;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Privileges.Standard.Models.Dao;

[Table("CustomPrivilegesTable")]
public class CustomPrivilegeDto : IUserDependencyDto
{
    [Indexed("PrKey", 1)]
    public int CoId { get; set; }

    public string Privilege { get; set; } = null!;

    [Indexed("PrKey", 2)]
    public int UserId { get; set; }

    public CustomPrivilegeDto()
    {
    }

    /// <summary>
    /// Leaves UserId at 0 and copies only CoId and the serialized privilege.
    /// </summary>
    public CustomPrivilegeDto(CustomPrivilege data)
    {
        CoId = data.CoId;
        Privilege = JsonConvert.SerializeObject(data.Privilege, Formatting.None);
    }
}
