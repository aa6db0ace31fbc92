using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;

namespace Zenralix.Interfaces.Components.Custom.UIRules.Models.Dao
{
    /// <summary>
    /// Storage of the ui rules, scoped by custom object.
    /// </summary>
    public interface ICustomUiRuleDao : ICustomResourceDao<CustomUIRule>
    {
    }
}
