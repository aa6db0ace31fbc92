using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;

namespace Zenralix.Interfaces.Components.Custom.Permissions.Models.Dao
{
    /// <summary>
    /// Storage of the permissions, scoped by custom object.
    /// </summary>
    public interface ICustomPermissionDao : ICustomResourceDao<CustomPermission>
    {
    }
}
