using Zenralix.Implementations.Components.Custom.Forms.Standard.Models;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Controllers;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.Forms.Controllers;
using Zenralix.Interfaces.Components.Custom.Forms.Models.Beans;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.Forms.Standard.Controllers;

/// <summary>
/// Represents the standard implementation of the controller interface for managing custom forms.
/// </summary>
public class CustomFormControllerStandard :
	CustomResourceControllerStandard<CustomForm, CustomFormModelStandard>,
	ICustomFormController
{
	/// <summary>
	/// This relative server command selects the forms resource; the base controller sends requests
	/// to it.
	/// </summary>
	private const string HttpCommandCustomForms = "custom_objects/forms";

	/// <summary>
	/// Initializes a new instance of the custom form controller.
	/// </summary>
	public CustomFormControllerStandard(CustomFormModelStandard model, INetManager netManager,
										IRequestParamsData requestParamsData, IParserFactory requestParserBuilder) : base(
		model, netManager, requestParamsData, requestParserBuilder)
	{
	}

	/// <summary>
	/// The custom object command for execute class on the server.
	/// </summary>
	public override string HttpCommandResource => HttpCommandCustomForms;
}
