using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;

namespace Zenralix.Interfaces.Components.Custom.Actions.Controllers
{
    /// <summary>
    /// Controller of the actions of each custom object: syncs them from the server and reads them.
    /// </summary>
    public interface ICustomActionController : ICustomResourceController<CustomAction>
    {
    }
}
