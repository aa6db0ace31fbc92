using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models;

namespace Zenralix.Interfaces.Components.Custom.UIRules.Models
{
    /// <summary>
    /// Cached ui rules of each custom object, with their hash.
    /// </summary>
    public interface ICustomUiRuleModel : ICustomResourceModel<CustomUIRule>
    {
    }
}
