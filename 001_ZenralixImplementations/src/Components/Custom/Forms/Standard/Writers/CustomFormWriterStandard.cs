using Zenralix.Implementations.Components.Custom.Forms.Standard.Models;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Writers;
using Zenralix.Interfaces.Components.Custom.Forms.Writers;
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Implementations.Components.Custom.Forms.Standard.Writers;

/// <summary>
/// Represents the implementation of a custom form writer in the standard configuration,
/// handling the serialization and management of custom form data.
/// </summary>
public class CustomFormWriterStandard :
	CustomResourceWriterStandard<Interfaces.Components.Custom.Forms.Models.Beans.CustomForm,
		CustomFormModelStandard>,
	ICustomFormWriter
{
	/// <summary>
	/// Provides functionality for writing custom form data, supporting serialization and hierarchical structures.
	/// </summary>
	public CustomFormWriterStandard(CustomFormModelStandard model, IParserFactory requestParserBuilder) : base(model,
		requestParserBuilder)
	{
	}
}
