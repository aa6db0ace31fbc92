using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Writers;

namespace Zenralix.Interfaces.Components.Custom.Permissions.Writers
{
    /// <summary>
    /// Writes permissions received from the server into the model.
    /// </summary>
    public interface ICustomPermissionWriter : ICustomResourceWriter<CustomPermission>
    {
    }
}
