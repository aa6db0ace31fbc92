using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;

namespace Zenralix.Interfaces.Components.Custom.Views.Controllers
{
    /// <summary>
    /// Controller of the views of each custom object: syncs them from the server and reads them.
    /// </summary>
    public interface ICustomViewController : ICustomResourceController<CustomView>
    {
    }
}
