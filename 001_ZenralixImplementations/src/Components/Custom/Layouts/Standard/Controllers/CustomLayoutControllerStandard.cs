/*
 * Binds the generic custom-resource controller to layouts. The constructor passes the layout
 * model, network manager, request parameters and parser factory straight to the base class. The
 * only behaviour added here is the resource path string exposed through HttpCommandResource.
 * Everything else is inherited from CustomResourceControllerStandard, with CustomLayout as the
 * resource type.
 */
using Zenralix.Interfaces.Components.Custom.Layouts.Controllers;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Implementations.Components.Custom.Layouts.Standard.Models;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Controllers;

namespace Zenralix.Implementations.Components.Custom.Layouts.Standard.Controllers
{
    /// <inheritdoc/>
    public class CustomLayoutControllerStandard :
        CustomResourceControllerStandard<
            /* Custom resource model type                      */ CustomLayout,
            /* Custom resource model class                     */ CustomLayoutModelStandard>,

                                                       ICustomLayoutController
    {
        /// <inheritdoc/>
        public CustomLayoutControllerStandard(
            CustomLayoutModelStandard model,
            INetManager netManager,
            IRequestParamsData requestParamsData,
            IParserFactory requestParserBuilder) : base(
                model,
                netManager,
                requestParamsData,
                requestParserBuilder)
        {
        }

        /// <summary>
        /// Relative path for the layout resource. It is kept as a constant so the override below
        /// returns the same string on every access.
        /// </summary>
        private const string HttpCommandCustomLayouts = "custom_objects/layouts";

        /// <inheritdoc/>
        public override string HttpCommandResource => HttpCommandCustomLayouts;
    }
}
