using Zenralix.Implementations.Components.Custom.Resources.Standard.Models;
using Zenralix.Interfaces.Components.Custom.Forms.Models;
using Zenralix.Interfaces.Components.Custom.Forms.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Forms.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Objects.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.Forms.Standard.Models;

/// <summary>
/// Represents the standard implementation of the model interface for custom forms.
/// </summary>
public class CustomFormModelStandard :
	CustomResourceModelStandard<CustomForm>,
	ICustomFormModel
{
	/// <summary>
	/// Represents the standard implementation of the model interface for custom forms
	/// </summary>
	public CustomFormModelStandard(ICustomFormDao dao, IMetaInfoModel coInfoModel,
								   IServerTimeProviderReadOnly serverTimeProvider) : base(dao, coInfoModel,
		serverTimeProvider)
	{
	}

	/// <summary>
	/// This name identifies the forms resource to the shared resource model base.
	/// </summary>
	private const string DefaultResourceName = "Forms";

	/// <inheritdoc />
	protected override string ResourceName => DefaultResourceName;

	/// <inheritdoc />
	protected override string GetResourceHash(Zenralix.Interfaces.Components.Custom.Objects.Models.Beans.CustomObject.ListHash hashes) => hashes?.Forms ?? string.Empty;
}
