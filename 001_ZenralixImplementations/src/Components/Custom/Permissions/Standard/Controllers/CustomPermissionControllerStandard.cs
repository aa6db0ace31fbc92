/*
 * Specializes the generic custom resource controller for permissions. It fixes CustomPermission
 * and CustomPermissionModelStandard as the base class's type arguments and passes every
 * constructor dependency straight to the base. Its only behaviour of its own is the resource path
 * it reports.
 */
using Zenralix.Implementations.Components.Custom.Permissions.Standard.Models;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Controllers;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.Permissions.Standard.Controllers
{
    public class CustomPermissionControllerStandard :
        CustomResourceControllerStandard<CustomPermission, CustomPermissionModelStandard>,
        ICustomPermissionController
    {
        private const string HttpCommandCustomPermissions = "custom_objects/permissions";

        public CustomPermissionControllerStandard(CustomPermissionModelStandard model, INetManager netManager,
            IRequestParamsData requestParamsData, IParserFactory requestParserBuilder) : base(model, netManager,
            requestParamsData, requestParserBuilder)
        {
        }

        /// <summary>
        /// Overrides the base controller's abstract-or-virtual resource path so that this
        /// controller reports custom_objects/permissions.
        /// </summary>
        public override string HttpCommandResource => HttpCommandCustomPermissions;
    }
}
