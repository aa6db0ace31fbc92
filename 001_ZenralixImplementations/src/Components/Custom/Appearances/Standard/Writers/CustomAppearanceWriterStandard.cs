using Zenralix.Implementations.Components.Custom.Appearances.Standard.Models;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Writers;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Appearances.Writers;
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Implementations.Components.Custom.Appearances.Standard.Writers;

/// <summary>
/// Binds the generic resource writer to appearances.
/// </summary>
public class CustomAppearanceWriterStandard :
    CustomResourceWriterStandard<CustomAppearance, CustomAppearanceModelStandard>,
    ICustomAppearanceWriter
{
    /// <summary>
    /// Takes the concrete model rather than ICustomAppearanceModel because the generic base is
    /// typed on CustomAppearanceModelStandard.
    /// </summary>
    public CustomAppearanceWriterStandard(CustomAppearanceModelStandard model, IParserFactory requestParserBuilder) :
        base(model, requestParserBuilder)
    {
    }
}
