using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.BusinessLogics.Permissions;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.JsEnvironments;

namespace Zenralix.Implementations.Components.BusinessLogics.Permissions.Standard
{
    /// <summary>
    /// Public class implementing the logic for permissions.
    /// </summary>
    /// <seealso cref="Zenralix.Interfaces.Components.BusinessLogics.Permissions.IPermissionsLogic" />
    public class PermissionsLogicStandard : IPermissionsLogic
    {
        private readonly ICustomPermissionController _customPermissionController;
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private IJsEnvironment _js;
        private int _coId;
        private IList<CustomPermission> _permissions;

        /// <summary>
        /// Initializes a new instance of the <see cref="PermissionsLogicStandard"/> class.
        /// </summary>
        /// <param name="internetConnectionChecker">The internet connection checker.</param>
        /// <param name="customPermissionController">The custom permission controller.</param>
        public PermissionsLogicStandard(IInternetConnectionChecker internetConnectionChecker, ICustomPermissionController customPermissionController)
        {
            _internetConnectionChecker = internetConnectionChecker;
            _customPermissionController = customPermissionController;
        }

        /// <summary>
        /// Gets a value indicating whether the user has the create permission.
        /// </summary>
        public bool IsCreatePermitted
        {
            get
            {
                // When offline, the action needs both its offline permission and the normal one.
                // When online, only the normal one is checked. The update, attachment-create,
                // attachment-delete and delete checks follow the same pattern.
                return IsInternetConnectionAvailable
                    ? HasPermissionByName(PermissionNames.CREATE.GetDescription())
                    : HasPermissionByName(PermissionNames.CREATE_ENTRIES_OFFLINE.GetDescription()) &&
                      HasPermissionByName(PermissionNames.CREATE.GetDescription());
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user has the update permission.
        /// </summary>
        public bool IsUpdatePermitted
        {
            get
            {
                return IsInternetConnectionAvailable
                    ? HasPermissionByName(PermissionNames.UPDATE.GetDescription())
                    : HasPermissionByName(PermissionNames.UPDATE_OFFLINE.GetDescription()) &&
                      HasPermissionByName(PermissionNames.UPDATE.GetDescription());
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user has the view attachment permission.
        /// </summary>
        public bool IsViewAttachmentPermitted
        {
            get
            {
                // Viewing attachments has no offline permission, so the result does not depend on
                // the connection state.
                return HasPermissionByName(PermissionNames.ATTACHMENT_VIEW.GetDescription());
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user has the create attachment permission.
        /// </summary>
        public bool IsCreateAttachmentPermitted
        {
            get
            {
                return IsInternetConnectionAvailable
                    ? HasPermissionByName(PermissionNames.ATTACHMENT_CREATE.GetDescription())
                    : HasPermissionByName(PermissionNames.ATTACHMENT_CREATE_OFFLINE.GetDescription()) &&
                      HasPermissionByName(PermissionNames.ATTACHMENT_CREATE.GetDescription());
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the user has the update attachment permission.
        /// </summary>
        public bool IsUpdateAttachmentPermitted
        {
            get
            {
                // Updating attachments is checked the same way online and offline.
                return HasPermissionByName(PermissionNames.ATTACHMENT_UPDATE.GetDescription());
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether the user has the delete attachment permission.
        /// </summary>
        public bool IsDeleteAttachmentPermitted
        {
            get
            {
                return IsInternetConnectionAvailable
                    ? HasPermissionByName(PermissionNames.ATTACHMENT_DELETE.GetDescription())
                    : HasPermissionByName(PermissionNames.ATTACHMENT_DELETE_OFFLINE.GetDescription()) &&
                      HasPermissionByName(PermissionNames.ATTACHMENT_DELETE.GetDescription());
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user has the create photo permission.
        /// </summary>
        public bool IsCreatePhotoPermitted
        {
            get
            {
                // Creating photos is checked the same way online and offline.
                return HasPermissionByName(PermissionNames.CREATE_PHOTO.GetDescription());
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user has the delete permission.
        /// </summary>
        public bool IsDeletePermitted
        {
            get
            {
                return IsInternetConnectionAvailable
                    ? HasPermissionByName(PermissionNames.DELETE.GetDescription())
                    : HasPermissionByName(PermissionNames.DELETE_OFFLINE.GetDescription()) &&
                      HasPermissionByName(PermissionNames.DELETE.GetDescription());
            }
        }

        /// <summary>
        /// Initializes the specified <see cref="IJsEnvironment"/> and company identifier for permissions.
        /// </summary>
        /// <param name="js">The <see cref="IJsEnvironment"/>.</param>
        /// <param name="coId">The company identifier.</param>
        public void Init(IJsEnvironment js, int coId)
        {
            // A repeated call with the same company keeps the cached list and the earlier js
            // environment. The field starts at 0, so a first call with coId 0 also returns here
            // and loads nothing.
            if(_coId == coId)
                return;

            // The company id is stored before loading, so a repeat call for it does not fetch
            // again even if the load returned nothing.
            _coId = coId;
            _js = js;
            _permissions = GetPermissionsBy(coId);
        }
        
        /// <summary>
        /// Gets the permissions by the company identifier.
        /// </summary>
        /// <param name="coId">The company identifier.</param>
        /// <returns>Returns the <see cref="CustomPermission"/> Beans.</returns>
        private IList<CustomPermission> GetPermissionsBy(int coId)
        {
            // A remote sync runs only when there are no local entries for the company; otherwise
            // the stored entries are used as they are.
            var permissions = _customPermissionController.GetEntriesBy(coId);
            if (permissions.Count > 0)
                return permissions;

            _customPermissionController.SyncForCoBySync(coId, 0);
            // The list is read again after syncing and may still be empty.
            return _customPermissionController.GetEntriesBy(coId);
        }

        /// <summary>
        /// Any remote host status other than the type's default value counts as connected.
        /// </summary>
        private bool IsInternetConnectionAvailable => _internetConnectionChecker.RemoteHostStatus() != default;

        private bool HasPermissionByName(string name)
        {
            // Only the first entry whose action matches is used. Before any permissions are
            // loaded, the lookup yields null.
            var permission = _permissions?.FirstOrDefault(x => x.Action == name);
            // An action with no entry counts as permitted, so only an existing rule can deny it.
            return permission == null || CalculatesScript(permission.Rule);
        }

        private bool CalculatesScript(string script)
        {
            // A null or empty rule denies. The literals "false" and "true" are matched in any
            // letter case and never reach the js environment.
            if (string.IsNullOrEmpty(script) || script.ToLower().Equals("false"))
                return false;

            if (script.ToLower().Equals("true"))
                return true;

            // Any other rule text is evaluated as script by the environment passed to Init.
            return _js.CalculateFunction(script, false, false);
        }
    }
}
