using Zenralix.Implementations.Components.Custom.Appearances.Standard.Models;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Controllers;
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.Appearances.Standard.Controllers;

/// <summary>
/// Fetching and storing are inherited; only the server command is specific to appearances.
/// </summary>
public class CustomAppearanceControllerStandard :
    CustomResourceControllerStandard<CustomAppearance, CustomAppearanceModelStandard>,
    ICustomAppearanceController
{
    private const string HttpCommandCustomAppearances = "custom_objects/appearances";

    /// <summary>
    /// Takes the concrete model type, the same one given as the base's generic argument.
    /// </summary>
    public CustomAppearanceControllerStandard(CustomAppearanceModelStandard model, INetManager netManager,
        IRequestParamsData requestParamsData, IParserFactory requestParserBuilder) :
        base(model, netManager, requestParamsData, requestParserBuilder)
    {
    }

    /// <summary>
    /// The server command the inherited fetch uses for appearances.
    /// </summary>
    public override string HttpCommandResource => HttpCommandCustomAppearances;
}
