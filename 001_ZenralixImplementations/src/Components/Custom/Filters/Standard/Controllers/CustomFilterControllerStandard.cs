using Zenralix.Implementations.Components.Custom.Filters.Standard.Models;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Controllers;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Filters.Models.Beans;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.Filters.Standard.Controllers;

/// <summary>
/// Represents the standard implementation of the controller interface for managing custom filters.
/// </summary>
public class CustomFilterControllerStandard :
	CustomResourceControllerStandard<CustomFilter, CustomFilterModelStandard>,
	ICustomFilterController
{
	/// <summary>
	/// This relative server command selects the filters resource; the base controller sends
	/// requests to it.
	/// </summary>
	private const string HttpCommandCustomFilters = "custom_objects/filters";

	/// <summary>
	/// Initializes a new instance of the custom filter controller.
	/// </summary>
	public CustomFilterControllerStandard(CustomFilterModelStandard model, INetManager netManager,
										IRequestParamsData requestParamsData, IParserFactory requestParserBuilder) : base(
		model, netManager, requestParamsData, requestParserBuilder)
	{
	}

	/// <summary>
	/// The custom object command for execute class on the server.
	/// </summary>
	public override string HttpCommandResource => HttpCommandCustomFilters;
}
