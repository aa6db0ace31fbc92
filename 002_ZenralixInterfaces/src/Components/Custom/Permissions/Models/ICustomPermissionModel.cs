using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models;

namespace Zenralix.Interfaces.Components.Custom.Permissions.Models
{
    /// <summary>
    /// Cached permissions of each custom object, with their hash.
    /// </summary>
    public interface ICustomPermissionModel : ICustomResourceModel<CustomPermission>
    {
    }
}
