using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Writers;

namespace Zenralix.Interfaces.Components.Custom.UIRules.Writers
{
    /// <summary>
    /// Writes ui rules received from the server into the model.
    /// </summary>
    public interface ICustomUIRuleWriter : ICustomResourceWriter<CustomUIRule>
    {
    }
}
