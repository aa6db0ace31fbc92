using Zenralix.Implementations.Components.Custom.Permissions.Standard.Models;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Writers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Writers;
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Implementations.Components.Custom.Permissions.Standard.Writers
{
    /// <summary>
    /// Binds the generic resource writer to permissions.
    /// </summary>
    public class CustomPermissionWriterStandard :
        CustomResourceWriterStandard<CustomPermission, CustomPermissionModelStandard>,
        ICustomPermissionWriter
    {
        /// <summary>
        /// Takes the concrete model class because it is the base writer's second type argument.
        /// </summary>
        public CustomPermissionWriterStandard(CustomPermissionModelStandard model, IParserFactory requestParserBuilder) :
            base(model, requestParserBuilder)
        {
        }
    }
}
