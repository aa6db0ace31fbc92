/*
 * Binds the generic standard resource writer to layout records and the layout model and adds no
 * behaviour of its own; the constructor only forwards the model and parser factory to the base
 * writer.
 */
using Zenralix.Implementations.Components.Custom.Layouts.Standard.Models;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Writers;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Layouts.Writers;
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Implementations.Components.Custom.Layouts.Standard.Writers
{
    public class CustomLayoutWriterStandard : CustomResourceWriterStandard<CustomLayout, CustomLayoutModelStandard>,
        ICustomLayoutWriter
    {
        public CustomLayoutWriterStandard(CustomLayoutModelStandard model, IParserFactory requestParserBuilder) :
            base(model, requestParserBuilder)
        {
        }
    }
}
