/*
 * Decides whether the user may open a related view of another custom object, and raises
 * OpenRelatedView if so. TryOpenRelatedView shows a spinner, then on a task checks the object's
 * ViewList permission. That rule is evaluated in a JS environment built from the shared form data,
 * and then the access-script checker must approve the view. A failed check hides the spinner and
 * reports an error, and no view is opened. SetJsEnvironment supplies the builder configuration and
 * form mode and should come first; without it, an empty configuration is fetched on first use and
 * kept for later calls. UI callbacks start as stubs until the presenter assigns them.
 */
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;

namespace Zenralix.Implementations.Presenters.CustomObjectForm.Standard;

public class CustomObjectFormRelatedOperation : ICustomObjectFormRelatedOperation
{
  private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomObjectFormRelatedOperation>();
  private readonly ICustomPermissionController _customPermissionController;
  private readonly IJsEnvironmentBuilder _jsBuilder;
  private readonly ICustomObjectFormPresenterData _presenterData;
  private readonly IL10NProvider _l10NProvider;
  private readonly IAccessScriptChecker _accessScriptChecker;
  private IJsEnvironmentBuilderConfiguration _jsBuilderConfig;
  private string _formMode;
  public Action<string> ShowSpinner { get; set; } = Zenralix.Interfaces.Presenters.Common.NullActions.ActionStub.NullAction;

  public Action HideSpinner { get; set; } = Zenralix.Interfaces.Presenters.Common.NullActions.ActionStub.NullAction;

  public Action<string, string> ShowMessage { get; set; } = Zenralix.Interfaces.Presenters.Common.NullActions.ActionStub.NullAction;

  public Action<string, string> ShowToast { get; set; } = Zenralix.Interfaces.Presenters.Common.NullActions.ActionStub.NullAction;

  /// <summary>
  /// Unlike the other callbacks, this one defaults to the local NullAction, so a missing assignment
  /// is logged instead of passing silently.
  /// </summary>
  public Action<RelatedItemParams, int> OpenRelatedView { get; set; } = NullAction;

  public CustomObjectFormRelatedOperation(ICustomObjectFormPresenterData presenterData, ICustomPermissionController customPermissionController, IJsEnvironmentBuilder jsEnvironmentBuilder, IL10NProvider l10NProvider, IAccessScriptChecker accessScriptChecker)
  {
    _presenterData = presenterData;
    _customPermissionController = customPermissionController;
    _jsBuilder = jsEnvironmentBuilder;
    _l10NProvider = l10NProvider;
    _accessScriptChecker = accessScriptChecker;
    _formMode = string.Empty;
  }

  /// <summary>
  /// The stored configuration is reused, and changed, by every later BuildJsEnvironment call. An
  /// empty formMode means no form mode is applied.
  /// </summary>
  public void SetJsEnvironment(IJsEnvironmentBuilderConfiguration jsBuilderConfig, string formMode)
  {
    _jsBuilderConfig = jsBuilderConfig;
    _formMode = formMode;
  }

  /// <summary>
  /// Only the spinner is shown on the caller's thread. The task is not returned, so the method
  /// returns before any check runs. Callbacks are invoked from inside the task.
  /// </summary>
  public void TryOpenRelatedView(int coId, int viewId, long id, int formId, int fieldId)
  {
    ShowSpinner(_l10NProvider.GetStringFor("please_wait", "Please wait..."));
    Task.Factory.StartNew(() =>
    {
      if (!HasPermissionForAccess(coId))
      {
        HideSpinner?.Invoke();
        ShowMessage?.Invoke(_l10NProvider.GetStringFor("error", "Error"), _l10NProvider.GetStringFor("not_authorized_to_access", "You are not authorized to access this page"));
        return;
      }

      // Runs only after the permission rule passes. A refusal goes to a toast carrying the
      // checker's own message, whereas a permission refusal uses a message dialog.
      if (!_accessScriptChecker.CanOpenView(coId, viewId, _presenterData.ToJsData(), out var errMessage))
      {
        HideSpinner?.Invoke();
        ShowToast?.Invoke(_l10NProvider.GetStringFor("error", "Error"), errMessage);
        return;
      }

      HideSpinner?.Invoke();
      OpenRelatedView?.Invoke(new RelatedItemParams { Id = id, CoId = coId, ViewId = viewId, FieldId = fieldId }, formId);
    }).ContinueWith(t =>
    {
      Logger.Error("Opening the related view failed: " + t.Exception);
      HideSpinner?.Invoke();
      ShowMessage?.Invoke(_l10NProvider.GetStringFor("error", "Error"), _l10NProvider.GetStringFor("unknown_error", "Unknown Error"));
    }, TaskContinuationOptions.OnlyOnFaulted);
  }

  /// <summary>
  /// Uses the first permission whose Action matches the ViewList description. If there is none,
  /// access is granted without building a JS environment; otherwise the result of evaluating its
  /// Rule decides.
  /// </summary>
  private bool HasPermissionForAccess(int coId)
  {
    var permission =
        GetPermissionsBy(coId)
            .FirstOrDefault(x => x.Action.Equals(PermissionNames.ViewList.GetDescription()));

    return permission == null || BuildJsEnvironment(coId).CalculateFunction(permission.Rule, false);
  }

  /// <summary>
  /// SetCustomObjectId writes coId into the shared configuration object, so the configuration held
  /// from SetJsEnvironment keeps the last checked object id. The environment's parent comes from
  /// the form's instance, parent ids and current items.
  /// </summary>
  private IJsEnvironment BuildJsEnvironment(int coId)
  {
    if (_jsBuilderConfig == null)
    {
      _jsBuilderConfig = _jsBuilder.GetEmptyConfiguration();
    }

    _jsBuilderConfig.SetCustomObjectId(coId);
    var jsEnv = _jsBuilder.Build(_jsBuilderConfig);
    if (!string.IsNullOrEmpty(_formMode))
    {
      jsEnv.SetFormMode(_formMode);
    }

    jsEnv.SetParent(coId, _presenterData.InstanceId, _presenterData.ParentCoId, _presenterData.ParentCiId, _presenterData.FormItems.Cast<IJsFieldData>().ToArray());
    return jsEnv;
  }

  /// <summary>
  /// If no entries are stored for coId, it syncs them once and reads again. The second result is
  /// returned even when it is still empty, which makes HasPermissionForAccess allow access.
  /// </summary>
  private IList<CustomPermission> GetPermissionsBy(int coId)
  {
    var permissions = _customPermissionController.GetEntriesBy(coId);
    if (permissions.Count > 0)
    {
      return permissions;
    }

    _customPermissionController.SyncForCoBySync(coId);
    return _customPermissionController.GetEntriesBy(coId);
  }

  /// <summary>
  /// Its signature matches Action&lt;RelatedItemParams, int&gt;, so it can serve as the
  /// OpenRelatedView default.
  /// </summary>
  private static void NullAction(RelatedItemParams arg1, int arg2)
  {
    Logger.Error("Stub for OpenRelatedView");
  }
}
