/*
 * Answers permission questions for a custom object (create, update, delete, attachments, photo,
 * access) by finding the permission entry with a matching action name and evaluating its rule
 * script. Create, update, delete and create-attachment checks depend on connectivity: while the
 * remote host reports Disconnected, both the offline permission and the regular one must pass.
 * Permission entries are synced through the controller when none are stored for the object. Rule
 * scripts that aren't literally true or false run in a JS environment supplied through
 * SetJsEnvironment, which must be called before such a rule is evaluated.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Logics;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Logics;

[ExcludeFromCodeCoverage]
public class JsPermissionsLogicStandard : IJsPermissionsLogic
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<JsPermissionsLogicStandard>();

    private readonly ICustomPermissionController _permissionController;
    private readonly IInternetConnectionChecker _internetConnectionChecker;
    private readonly ICustomObjectController _objectController;
    /// <summary>
    /// Shared JS environment used for every rule script; it is set only by SetJsEnvironment.
    /// </summary>
    private IJsEnvironment _js;
    /// <summary>
    /// Object id the shared environment is normally scoped to; CalculatesScript switches away from
    /// it and back when checking another object.
    /// </summary>
    private int _coId = 0;

    public JsPermissionsLogicStandard(IInternetConnectionChecker internetConnectionChecker, ICustomPermissionController permissionController,
        ICustomObjectController objectController)
    {
        _internetConnectionChecker = internetConnectionChecker;
        _permissionController = permissionController;
        _objectController = objectController;
    }

    /// <summary>
    /// Any status other than Disconnected counts as online.
    /// </summary>
    private bool IsInternetConnectionAvailable => _internetConnectionChecker.RemoteHostStatus() != NetworkConnectionStatuses.Disconnected;

    public bool IsCreateAttachmentPermitted(int coId)
    {
        // Example offline: CREATE_ATTACHMENT_OFFLINE passes but CREATE_ATTACHMENT's rule evaluates
        // to false, so the result is false. Online, only CREATE_ATTACHMENT is checked.
        return IsInternetConnectionAvailable
            ? HasPermissionByName(coId, PermissionNames.CREATE_ATTACHMENT.GetDescription())
            : HasPermissionByName(coId, PermissionNames.CREATE_ATTACHMENT_OFFLINE.GetDescription()) && 
              HasPermissionByName(coId, PermissionNames.CREATE_ATTACHMENT.GetDescription());
    }

    /// <summary>
    /// Resolves the alias to an id and delegates; an unknown alias is logged and denied.
    /// </summary>
    public bool IsCreatePermitted(string coAlias)
    {
        var co = _objectController.GetCustomObjectBy(coAlias);
        if (co == null)
        {
         Logger.Error("IsCreatePermitted(" + coAlias + " error: Can't find CustomObject");   
         return false;
        }
        
        return IsCreatePermitted(co.Id);
    }

    public bool IsCreatePermitted(int coId)
    {
        return IsInternetConnectionAvailable
            ? HasPermissionByName(coId, PermissionNames.CREATE_ENTRIES.GetDescription())
            : HasPermissionByName(coId, PermissionNames.CREATE_ENTRIES_OFFLINE.GetDescription()) && 
              HasPermissionByName(coId, PermissionNames.CREATE_ENTRIES.GetDescription());
    }

    public bool IsCreatePhotoPermitted(int coId)
    {
        return HasPermissionByName(coId, PermissionNames.CREATE_PHOTO.GetDescription());
    }

    public bool IsDeletePermitted(int coId)
    {
        return IsInternetConnectionAvailable
            ? HasPermissionByName(coId, PermissionNames.DELETE_ENTRIES.GetDescription())
            : HasPermissionByName(coId, PermissionNames.DELETE_ENTRIES_OFFLINE.GetDescription()) && 
              HasPermissionByName(coId, PermissionNames.DELETE_ENTRIES.GetDescription());
    }

    public bool IsAccessPermitted(int coId)
    {
        return HasPermissionByName(coId, PermissionNames.ACCESS.GetDescription());
    }

    public bool IsUpdatePermitted(int coId)
    {
        return IsInternetConnectionAvailable
            ? HasPermissionByName(coId, PermissionNames.UPDATE_ENTRIES.GetDescription())
            : HasPermissionByName(coId, PermissionNames.UPDATE_ENTRIES_OFFLINE.GetDescription()) && 
              HasPermissionByName(coId, PermissionNames.UPDATE_ENTRIES.GetDescription());
    }

    public bool IsViewAttachmentPermitted(int coId)
    {
        return HasPermissionByName(coId, PermissionNames.VIEW_ATTACHMENT.GetDescription());
    }

    /// <summary>
    /// Binds the environment and its home object id; later checks for other ids switch the
    /// environment's object id temporarily.
    /// </summary>
    public void SetJsEnvironment(IJsEnvironment js, int coId)
    {
        _js = js;
        _coId = coId;
    }

    /// <summary>
    /// Denies when the object is unknown or has no permission entries at all. When entries exist
    /// but none matches the action name, the action is allowed.
    /// </summary>
    private bool HasPermissionByName(int coId, string name)
    {
        var co = _objectController.GetCustomObjectBy(coId: coId);
        if (co == null)
        {
            return false;
        }

        var permissions = GetPermissionsBy(coId);

        if (permissions == null || permissions.Count == 0)
        {
            return false;
        }

        // Only the first entry with a matching action is used, so any later duplicates are
        // ignored.
        var permission = permissions.FirstOrDefault(x => x.Action == name);
        return permission == null || CalculatesScript(permission.Rule, coId);
    }

    private System.Collections.Generic.IList<Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans.CustomPermission> GetPermissionsBy(int coId)
    {
        var permissions = _permissionController.GetEntriesBy(coId);

        if (permissions.Count > 0)
        {
            return permissions;
        }

        // A local miss triggers a sync, then the entries are read again; the result may still be
        // empty.
        _permissionController.SyncForCoBySync(coId, 0L);

        return _permissionController.GetEntriesBy(coId);
    }

    /// <summary>
    /// "false" and "true" are matched case-insensitively and short-circuit without touching the JS
    /// environment; an empty script counts as false.
    /// </summary>
    private bool CalculatesScript(string script, int coId)
    {
        if (string.IsNullOrEmpty(script) || script.ToLower().Equals("false"))
        {
            return false;
        }

        if (script.ToLower().Equals("true"))
        {
            return true;
        }

        try
        {
            // The environment is pointed at the checked object before the script runs so the
            // script sees that object's context.
            if (coId != _coId)
            {
                _js.SetCoId(coId);_js.Execute(script.GetShieldScript(), true, true);
            }
            else
            {
                _js.Execute(script.GetShieldScript(), true, true);
            }
            
            // The script's completion value is converted to bool; a conversion failure is caught
            // like any script error.
            return Convert.ToBoolean(_js.GetCompletionValue());
        }
        catch (Exception e)
        {   Logger.Error($"Script [{script}] throw {e.Message} {e.StackTrace}",e);
        }
        finally
        {
            // Restores the home object id whether the script succeeded or threw, so later checks
            // for _coId run in the right context.
            if (coId != _coId)
            {
                _js.SetCoId(_coId);
            }
        }

        // Reached only when the script or the conversion threw, so errors deny the permission.
        return false;
    }
}
