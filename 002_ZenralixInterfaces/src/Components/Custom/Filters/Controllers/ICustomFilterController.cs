using Zenralix.Interfaces.Components.Custom.Filters.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;

namespace Zenralix.Interfaces.Components.Custom.Filters.Controllers
{
    /// <summary>
    /// Controller of the filters of each custom object: syncs them from the server and reads them.
    /// </summary>
    public interface ICustomFilterController : ICustomResourceController<CustomFilter>
    {
    }
}
