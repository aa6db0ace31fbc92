using Zenralix.Implementations.Components.Custom.Resources.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.UIRules.Standard.Models;
using Zenralix.Interfaces.Components.Custom.UIRules.Controllers;
using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.UIRules.Standard.Controllers;

/// <summary>
/// Fetching and storing are inherited; only the server command is specific to UI rules.
/// </summary>
public class CustomUiRuleControllerStandard :
    CustomResourceControllerStandard<CustomUIRule, CustomUiRuleModelStandard>,
    ICustomUiRuleController
{
    /// <summary>
    /// The request path for UI rules, returned through HttpCommandResource.
    /// </summary>
    private const string HttpCommandCustomUiRules = "custom_objects/ui_rules";

    /// <summary>
    /// Takes the concrete model because it is the base controller's second type argument.
    /// </summary>
    public CustomUiRuleControllerStandard(CustomUiRuleModelStandard model, INetManager netManager,
        IRequestParamsData requestParamsData, IParserFactory requestParserBuilder) :
        base(model, netManager, requestParamsData, requestParserBuilder)
    {
    }

    public override string HttpCommandResource => HttpCommandCustomUiRules;
}
