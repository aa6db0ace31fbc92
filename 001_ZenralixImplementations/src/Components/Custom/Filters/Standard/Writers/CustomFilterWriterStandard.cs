using Zenralix.Implementations.Components.Custom.Filters.Standard.Models;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Writers;
using Zenralix.Interfaces.Components.Custom.Filters.Writers;
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Implementations.Components.Custom.Filters.Standard.Writers;

/// <summary>
/// Represents the implementation of a custom filter writer in the standard configuration,
/// handling the serialization and management of custom filter data.
/// </summary>
public class CustomFilterWriterStandard :
	CustomResourceWriterStandard<Interfaces.Components.Custom.Filters.Models.Beans.CustomFilter,
		CustomFilterModelStandard>,
	ICustomFilterWriter
{
	/// <summary>
	/// Provides functionality for writing custom filter data, supporting serialization and hierarchical structures.
	/// </summary>
	public CustomFilterWriterStandard(CustomFilterModelStandard model, IParserFactory requestParserBuilder) : base(
		model, requestParserBuilder)
	{
	}
}
