/*
 * Decides whether a custom object's view may be opened by evaluating JavaScript access rules
 * stored on the object and on the view. CanOpenView checks the object's AccessScript first and the
 * view's ConditionScript second, stops at the first denial and returns a localized message through
 * the out parameter. Each check builds a new JS environment scoped to the object id, fills in the
 * parent form's data when a form is passed, evaluates the script, and disposes the environment
 * afterwards.
 */
using System.Diagnostics.CodeAnalysis;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;

[ExcludeFromCodeCoverage]


public class AccessScriptChecker : IAccessScriptChecker
{

    private readonly ICustomObjectController _objectController;
    private readonly ICustomViewController _viewController;
    private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
    private readonly IL10NProvider _l10NProvider;

    public AccessScriptChecker(ICustomObjectController objectController, ICustomViewController viewController, IJsEnvironmentBuilder jsEnvironmentBuilder, IL10NProvider l10NProvider)
    {
        _objectController = objectController;
        _viewController = viewController;
        _jsEnvironmentBuilder = jsEnvironmentBuilder;
        _l10NProvider = l10NProvider;
    }

    /// <summary>
    /// Runs both scripts without parent form data. The model check runs first, so an unknown object
    /// always yields the model message and never the view message; on success the error is null.
    /// </summary>
    public bool CanOpenView(int coId, int viewId, out string error)
    {
        if (!HasAccessToModel(coId))
        {
            error = _l10NProvider.GetStringFor("no_access_to_model", "You have no access to the model");
            return false;
        }

        if (!HasAccessToView(coId, viewId))
        {
            error = _l10NProvider.GetStringFor("no_access_to_view", "You have no access to the view");
            return false;
        }

        error = null;
        return true;
    }

    /// <summary>
    /// Uses the same order as the other overload, but both scripts can see the form's instance id,
    /// parent ids and items.
    /// </summary>
    public bool CanOpenView(int coId, int viewId, IJsFormParams form, out string error)
    {
        if (!HasAccessToModel(coId, form))
        {
            error = _l10NProvider.GetStringFor("no_access_to_model", "You have no access to the model");
            return false;
        }

        if (!HasAccessToView(coId, viewId, form))
        {
            error = _l10NProvider.GetStringFor("no_access_to_view", "You have no access to the view");
            return false;
        }

        error = null;
        return true;
    }

    /// <summary>
    /// Returns false when the object can't be found. An empty script, or exactly "true"
    /// (case-sensitive), grants access without building a JS environment.
    /// </summary>
    public bool HasAccessToModel(int coId, IJsFormParams form = null)
    {
        var customObject = _objectController.GetCustomObjectBy(coId);

        if (customObject == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(customObject.AccessScript) || object.Equals(customObject.AccessScript, "true"))
        {
            return true;
        }

        using var js = _jsEnvironmentBuilder
            .Build(_jsEnvironmentBuilder.GetEmptyConfiguration()
            .SetCustomObjectId(coId));

        if (form != null)
        {
            // The collection expression passes the form items as a new collection built from them.
            js.SetParent(coId, form.InstanceId, form.ParentCoId, form.ParentCiId, [.. form.FormItems]);
        }

        return js.CalculateFunction(customObject.AccessScript);
    }

    /// <summary>
    /// Unlike the model check, a view without a condition script is denied. If the view isn't
    /// found, a sync for the object runs and the lookup is repeated; the second lookup always runs
    /// and decides the result.
    /// </summary>
    public bool HasAccessToView(int coId, int viewId, IJsFormParams form = null)
    {
        var customView = _viewController.GetEntryBy(coId, viewId);

        if (customView == null)
        {
            _viewController.SyncForCoBySync(coId);
        }

        customView = _viewController.GetEntryBy(coId, viewId);

        // Example: the view exists but its ConditionScript is empty, so the method returns false
        // and builds no environment.
        if (customView == null || string.IsNullOrEmpty(customView.ConditionScript))
        {
            return false;
        }

        using var js = _jsEnvironmentBuilder
            .Build(_jsEnvironmentBuilder.GetEmptyConfiguration()
            .SetCustomObjectId(coId));

        if (form != null)
        {
            js.SetParent(coId, form.InstanceId, form.ParentCoId, form.ParentCiId, [.. form.FormItems]);
        }

        return js.CalculateFunction(customView.ConditionScript);
    }
}
