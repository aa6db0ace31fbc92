using Zenralix.Implementations.Components.Custom.Actions.Standard.Models;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Controllers;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.Actions.Standard.Controllers;

/// <summary>
/// Fetching and storing are inherited; only the server command is specific to actions.
/// </summary>
public class CustomActionControllerStandard :
    CustomResourceControllerStandard<CustomAction, CustomActionModelStandard>,
    ICustomActionController
{
    private const string HttpCommandCustomActions = "custom_objects/actions";

    public CustomActionControllerStandard(CustomActionModelStandard model, INetManager netManager,
        IRequestParamsData requestParamsData, IParserFactory requestParserBuilder) :
        base(model, netManager, requestParamsData, requestParserBuilder)
    {
    }

    /// <summary>
    /// The server command the inherited fetch uses for actions.
    /// </summary>
    public override string HttpCommandResource => HttpCommandCustomActions;
}
