using Zenralix.Implementations.Components.Custom.Resources.Standard.Writers;
using Zenralix.Implementations.Components.Custom.UIRules.Standard.Models;
using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;
using Zenralix.Interfaces.Components.Custom.UIRules.Writers;
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Implementations.Components.Custom.UIRules.Standard.Writers;

/// <summary>
/// Binds the generic resource writer to UI rules.
/// </summary>
public class CustomUIRuleWriterStandard :
    CustomResourceWriterStandard<CustomUIRule, CustomUiRuleModelStandard>,
    ICustomUIRuleWriter
{
    /// <summary>
    /// Takes the concrete model because it is the base writer's second type argument.
    /// </summary>
    public CustomUIRuleWriterStandard(CustomUiRuleModelStandard model, IParserFactory requestParserBuilder) :
        base(model, requestParserBuilder)
    {
    }
}
