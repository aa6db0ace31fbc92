/*
 * Builds standard permission logic objects for the JS environment from an internet connection
 * checker, a permission controller and an object controller, all three supplied once at
 * construction.
 */
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.JsEnvironments.Logics;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Logics
{
    /// <summary>
    /// <see cref="IJsPermissionsLogicBuilder"/> contract adapter for standard
    /// </summary>
    public class JsPermissionsLogicBuilderStandard : IJsPermissionsLogicBuilder
    {
        /// <summary>
        /// No argument is checked here, so whatever is passed, including null, reaches every logic
        /// object that Build creates.
        /// </summary>
        public JsPermissionsLogicBuilderStandard(
            IInternetConnectionChecker internetConnectionChecker,
            ICustomPermissionController permissionController,
            ICustomObjectController objectController)
        {
            _internetConnectionChecker = internetConnectionChecker;
            _permissionController = permissionController;
            _objectController = objectController;
        }

        /// <summary>
        /// Each call returns a new JsPermissionsLogicStandard and passes it the same three objects
        /// this builder was constructed with, so successive results share those dependencies.
        /// </summary>
        public IJsPermissionsLogic Build()
        {
            return new JsPermissionsLogicStandard(
                _internetConnectionChecker,
                _permissionController,
                _objectController);
        }

        private readonly IInternetConnectionChecker _internetConnectionChecker;

        private readonly ICustomPermissionController _permissionController;

        private readonly ICustomObjectController _objectController;
    }
}
