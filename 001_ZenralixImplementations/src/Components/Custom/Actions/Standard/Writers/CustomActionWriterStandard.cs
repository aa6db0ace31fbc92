using Zenralix.Implementations.Components.Custom.Actions.Standard.Models;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Writers;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Actions.Writers;
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Implementations.Components.Custom.Actions.Standard.Writers;

/// <summary>
/// Binds the generic resource writer to actions.
/// </summary>
public class CustomActionWriterStandard :
    CustomResourceWriterStandard<CustomAction, CustomActionModelStandard>,
    ICustomActionWriter
{
    /// <summary>
    /// Adds nothing; the generic writer does all the work for CustomAction with this model type.
    /// </summary>
    public CustomActionWriterStandard(CustomActionModelStandard model, IParserFactory requestParserBuilder) :
        base(model, requestParserBuilder)
    {
    }
}
