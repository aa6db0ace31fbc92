/*
 * Exposes the current user to scripts, with identity, location, workgroup and admin checks passed
 * on to JsCurrentUser, and attachment and create/update/delete checks sent to IJsPermissionsLogic.
 * Those checks use either the object id fixed at construction or one the script supplies.
 * setOptions stores per-object options that NeedCheckPermission reads, so a script can switch off
 * create, update or delete checks for an object. Those options only affect checks made after
 * setOptions for that id. getValue reads fields through an instance wrapper built once for the
 * user's id, and getGPSData asks the location provider afresh on each call.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using Jint.Native;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments.Logics;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    public class JsPlasticineUserWrapper
    {
        /// <summary>
        /// Options keyed by custom object id; each entry is replaced whole by setOptions, never
        /// merged.
        /// </summary>
        private readonly IDictionary<int, IDictionary<string, object>> _options;

        private readonly IJsPermissionsLogic _permissionsLogic;
        private readonly ICustomObjectController _objectController;
        private readonly ILocationProvider _locationProvider;
        private readonly JsCurrentUser _currentUser;
        /// <summary>
        /// Object id used by every parameterless overload below.
        /// </summary>
        private readonly int _coId;
        private readonly IJsInstanceWrapper _userInstance;

        public JsPlasticineUserWrapper(IJsPermissionsLogic permissionsLogic, ICustomObjectController objectController,
            IJsInstanceWrapperCreator instanceWrapperCreator, ILocationProvider locationProvider, JsCurrentUser currentUser, int coId)
        {
            _permissionsLogic = permissionsLogic;
            _objectController = objectController;
            _locationProvider = locationProvider;
            _currentUser = currentUser;
            _coId = coId;
            // Created once for the current user's id; getValue reads fields through it for the
            // wrapper's lifetime.
            _userInstance = instanceWrapperCreator.Create(currentUser.getId());
            _options = new Dictionary<int, IDictionary<string, object>>();
        }

        public int getId()
        {
            return _currentUser.getId();
        }

        public bool canAttach()
        {
            return _permissionsLogic.IsCreateAttachmentPermitted(_coId);
        }

        public bool canAttach(int coId)
        {
            return _permissionsLogic.IsCreateAttachmentPermitted(coId);
        }

        public bool canAttachPhoto()
        {
            return _permissionsLogic.IsCreatePhotoPermitted(_coId);
        }

        public bool canAttachPhoto(int coId)
        {
            return _permissionsLogic.IsCreatePhotoPermitted(coId);
        }

        public bool canViewAttachment()
        {
            return _permissionsLogic.IsViewAttachmentPermitted(_coId);
        }

        public bool canViewAttachment(int coId)
        {
            return _permissionsLogic.IsViewAttachmentPermitted(coId);
        }

        /// <summary>
        /// Runs the same check as canViewAttachment for the current object.
        /// </summary>
        public bool canReadAttachment()
        {
            return _permissionsLogic.IsViewAttachmentPermitted(_coId);
        }

        public double getActualLatitude()
        {
            return _currentUser.getActualLatitude();
        }

        public double getActualLongitude()
        {
            return _currentUser.getActualLongitude();
        }

        public bool canAtLeastRead()
        {
            return _currentUser.canAtLeastRead();
        }

        public bool canAtLeastWrite()
        {
            return _currentUser.canAtLeastWrite();
        }

        public bool isAdmin()
        {
            return _currentUser.isAdmin();
        }

        /// <summary>
        /// Always false for this wrapper.
        /// </summary>
        public bool isGuest()
        {
            return false;
        }

        public bool isBelongsToWorkgroup(int? groupId)
        {
            return _currentUser.isBelongsToWorkgroup(groupId);
        }

        public bool isBelongsToWorkgroupByAlias(string alias)
        {
            return _currentUser.isBelongsToWorkgroupByAlias(alias);
        }

        public bool isBelongsToWorkgroupByName(string name)
        {
            return _currentUser.isBelongsToWorkgroupByName(name);
        }

        public object[] getWorkgroups()
        {
            var workgroups = _currentUser.getWorkgroups();
            return workgroups;
        }

        /// <summary>
        /// "id" is let through even when no field has that alias; an unknown alias or a null
        /// instance wrapper yields JS undefined rather than null.
        /// </summary>
        public object getValue(string alias)
        {
            if (_userInstance != null && (alias.Equals("id") || _userInstance.getFieldByAlias(alias) != null))
            {
                return _userInstance?.getValueByField(alias);
            }
            return JsEngineHelper.JsUndefined;
        }

        public object getValue()
        {
            return JsEngineHelper.JsUndefined;
        }

        public bool canCreate()
        {
            return canCreate(_coId);
        }

        /// <summary>
        /// The permissions logic is asked only when NeedCheckPermission says so: after
        /// setOptions(5, {check_permission: {insert: false}}), canCreate(5) returns true without
        /// asking it.
        /// </summary>
        public bool canCreate(int coId)
        {
            return !NeedCheckPermission(coId, "insert") || _permissionsLogic.IsCreatePermitted(coId);
        }

        /// <summary>
        /// Resolves the alias to an id; an unknown alias throws ArgumentException instead of
        /// returning false.
        /// </summary>
        public bool canCreate(string coAlias)
        {
            var co = _objectController.GetCustomObjectBy(coAlias);
            if (co == null)
            {
                throw new ArgumentException("canCreate(" + coAlias + ") custom object not found");
            }
            return canCreate(co.Id);
        }

        /// <summary>
        /// Unlike create and delete, update has only the current-object form, keyed by "update" in
        /// the options.
        /// </summary>
        public bool canUpdate()
        {
            return !NeedCheckPermission(_coId, "update") || _permissionsLogic.IsUpdatePermitted(_coId);
        }

        public bool canDelete()
        {
            return canDelete(_coId);
        }

        public bool canDelete(int coId)
        {
            return !NeedCheckPermission(coId, "delete") || _permissionsLogic.IsDeletePermitted(coId);
        }

        public bool canDelete(string coAlias)
        {
            var co = _objectController.GetCustomObjectBy(coAlias);
            if (co == null)
            {
                throw new ArgumentException("canDelete(" + coAlias + ") custom object not found");
            }
            return canDelete(co.Id);
        }

        public void setOptions(int coId, ExpandoObject args)
        {
            // Top-level entries of the script object are copied, so later reassignment of its
            // properties does not change the stored options.
            var result = new Dictionary<string, object>(args);
            _options[coId] = result;
        }

        public JsUserGPSData getGPSData()
        {
            // The 'Z' in the format is written literally, not derived from the timestamp, and the
            // fixed en-GB culture keeps the digits and separators from depending on the device
            // culture.
            var actualLocationPoint = _locationProvider.GetActualLocationPoint();
            return new JsUserGPSData
            {
                p_lat = actualLocationPoint.Latitude,
                p_lon = actualLocationPoint.Longitude,
                accuracy = actualLocationPoint.Accuracy,
                reported_at = actualLocationPoint.Timestamp.ToString("yyyy-MM-dd'T'HH:mm:ss.fffZ",CultureInfo.GetCultureInfo("en-GB"))
            };
        }

        public string getLanguage()
        {
            // Falls back to "en" when there is no current user or it has no locale.
            return _currentUser?.getLocale() ?? "en";
        }

        /// <summary>
        /// Returns true (check needed) unless the object's options hold a check_permission
        /// dictionary that turns this permission off. An "all" entry that is false forces checking
        /// whatever the per-permission entries say. Otherwise a per-permission entry that is false
        /// skips the check, and a missing one keeps it. Examples: {all: true, delete: false} skips
        /// the delete check, while {all: false, delete: false} keeps it. Values go through
        /// Convert.ToBoolean, so 0 counts as false and a string such as "abc" throws
        /// FormatException.
        /// </summary>
        private bool NeedCheckPermission(int coId, string permission)
        {
            if (!_options.ContainsKey(coId))
            {
                return true;
            }
            IDictionary<string, object> objectOptions = _options[coId];
            // A check_permission value that is not a dictionary (a script object converted to
            // ExpandoObject is one) is ignored and checking stays on.
            if (!objectOptions.ContainsKey("check_permission") || !(objectOptions["check_permission"] is IDictionary<string, object>))
            {
                return true;
            }
            var permissionOptions = (IDictionary<string, object>)objectOptions["check_permission"];
            if (permissionOptions.ContainsKey("all") && !Convert.ToBoolean(permissionOptions["all"]))
            {
                return true;
            }
            return !permissionOptions.ContainsKey(permission) || Convert.ToBoolean(permissionOptions[permission]);
        }
    }

    /// <summary>
    /// Value returned to scripts by getGPSData; reported_at holds the already formatted timestamp
    /// string.
    /// </summary>
    public struct JsUserGPSData
    {
        public double p_lat
        {
            get; set;
        }
        public double p_lon
        {
            get; set;
        }
        public double accuracy
        {
            get; set;
        }

        public string reported_at
        {
            get; set;
        }
    }
}
