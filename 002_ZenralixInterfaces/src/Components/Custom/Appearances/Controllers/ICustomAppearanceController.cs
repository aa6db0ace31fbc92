using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Controllers
{
    /// <summary>
    /// Controller of the appearances of each custom object: syncs them from the server and reads them.
    /// </summary>
    public interface ICustomAppearanceController : ICustomResourceController<CustomAppearance>
    {
    }
}
