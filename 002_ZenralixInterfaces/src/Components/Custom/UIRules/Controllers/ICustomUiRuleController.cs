using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;

namespace Zenralix.Interfaces.Components.Custom.UIRules.Controllers
{
    /// <summary>
    /// Controller of the ui rules of each custom object: syncs them from the server and reads them.
    /// </summary>
    public interface ICustomUiRuleController : ICustomResourceController<CustomUIRule>
    {
    }
}
