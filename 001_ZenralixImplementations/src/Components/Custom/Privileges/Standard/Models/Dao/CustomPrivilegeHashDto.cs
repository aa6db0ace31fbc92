/*
 * Row type for the hash table, storing each hash as given. CoId and UserId form the two-column
 * PrKey index.
 */
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;
using Zenralix.Interfaces.Components.DbManager;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Privileges.Standard.Models.Dao;

[Table("CustomPrivilegeHashesTable")]
public class CustomPrivilegeHashDto : IUserDependencyDto
{
    [Indexed("PrKey", 1)]
    public int CoId { get; set; }

    public string Hash { get; set; } = null!;

    [Indexed("PrKey", 2)]
    public int UserId { get; set; }

    public CustomPrivilegeHashDto()
    {
    }

    /// <summary>
    /// Copies only CoId and Hash, so UserId stays 0.
    /// </summary>
    public CustomPrivilegeHashDto(PrivilegeHash data)
    {
        CoId = data.CoId;
        Hash = data.Hash;
    }
}
