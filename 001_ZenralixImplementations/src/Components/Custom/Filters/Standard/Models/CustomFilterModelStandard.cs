using Zenralix.Implementations.Components.Custom.Resources.Standard.Models;
using Zenralix.Interfaces.Components.Custom.Filters.Models;
using Zenralix.Interfaces.Components.Custom.Filters.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Filters.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Objects.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.Filters.Standard.Models;

/// <summary>
/// Represents the standard implementation of the model interface for custom filters.
/// </summary>
public class CustomFilterModelStandard :
	CustomResourceModelStandard<CustomFilter>,
	ICustomFilterModel
{
	/// <summary>
	/// Represents the standard implementation of the model interface for custom filters
	/// </summary>
	public CustomFilterModelStandard(ICustomFilterDao dao, IMetaInfoModel coInfoModel,
								   IServerTimeProviderReadOnly serverTimeProvider) : base(dao, coInfoModel,
		serverTimeProvider)
	{
	}

	/// <summary>
	/// This name identifies the filters resource to the shared resource model base.
	/// </summary>
	private const string DefaultResourceName = "Filters";

	/// <inheritdoc />
	protected override string ResourceName => DefaultResourceName;

	/// <inheritdoc />
	protected override string GetResourceHash(Zenralix.Interfaces.Components.Custom.Objects.Models.Beans.CustomObject.ListHash hashes) => hashes?.Filters ?? string.Empty;
}
