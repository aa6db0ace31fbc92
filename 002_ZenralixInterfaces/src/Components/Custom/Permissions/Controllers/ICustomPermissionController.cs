using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;

namespace Zenralix.Interfaces.Components.Custom.Permissions.Controllers
{
    /// <summary>
    /// Controller of the permissions of each custom object: syncs them from the server and reads them.
    /// </summary>
    public interface ICustomPermissionController : ICustomResourceController<CustomPermission>
    {
    }
}
