using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;

namespace Zenralix.Interfaces.Components.Custom.Layouts.Controllers
{
    /// <summary>
    /// Controller of the layouts of each custom object: syncs them from the server and reads them.
    /// </summary>
    public interface ICustomLayoutController : ICustomResourceController<CustomLayout>
    {
    }
}
