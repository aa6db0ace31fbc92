/*
 * Fills a global reference picker in two steps: first the list of models (custom objects) the user
 * may pick, then the records of the chosen model. RequestModelsList works in the background and
 * reports each model through AddGlobalReferenceModelItem and the prompt through UpdateTitle. When
 * the caller gives no reference data, it syncs objects and views if the caches are empty. It then
 * checks each object against its JS scripts and Access permission in one shared JS environment,
 * and takes the first visible view. RequestGlobalReferenceItems stores the chosen model, view and
 * qualifier. It then builds the record list at once for an empty query, or after the quick-search
 * timer for a long enough query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Implementations.Presenters.CustomViews.Standard.Beans;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Layouts.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.CustomViews.Beans;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Components.Workers.PeriodicSync;

namespace Zenralix.Implementations.Presenters.CustomViews.Standard;

///<summary>Use for interaction with CustomJsGlobalReferenceView</summary>
///<since>5.2.0</since>
/// <inheritdoc cref="Zenralix.Interfaces.Presenters.CustomViews.ICustomJsGlobalReferenceViewPresenter"/>
public class CustomJsGlobalReferenceViewPresenterStandard : CustomViewPresenterStandard,
  ICustomJsGlobalReferenceViewPresenter
{
  /// <summary>
  /// Logs failed syncs of custom objects and views. A failure is logged and the work goes on with
  /// whatever the caches hold.
  /// </summary>
  private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomGlobalReferenceViewPresenterStandard>();

  /// <summary>
  /// Id given to the Granted results made before any sync, so the status check passes when no sync
  /// was needed.
  /// </summary>
  private const int FakeId = -1;

  public CustomJsGlobalReferenceViewPresenterStandard(ICustomViewActionsPresenter viewActionsPresenter,
    ICustomViewController viewController, ICustomObjectController objectController,
    ICustomLayoutController layoutController, ICustomInstanceViewController instanceViewController,
    ICustomInstanceController instanceController,
    IPresaveInstanceResource presaveInstanceResource, IL10NProvider l10NProvider,
    ICustomInstanceNotificationController notificationController, ICustomActionController actionController,
    ICustomPermissionController permissionController, ICustomAppearanceController appearanceController,
    ICustomFilterController filterController, IPeriodicSyncWorker periodicSyncWorker,
    IFilterCalculationService filterCalculationService, IServerTimeProviderReadOnly serverTimeProvider,
    IInternetConnectionChecker internetConnectionChecker, IRemoteSettingsController remoteSettingsController,
    ISearchBehaviourSettings searchBehaviourSettings, ICustomViewEnterValueOperation enterValueOperation,
    ICustomViewSendOperation sendOperation, IJsEnvironmentBuilder jsEnvironmentBuilder,
    IJsUiActionsPresenter jsUiActionsPresenter, IJsBgActionsPresenter jsBgActionsPresenter,
    ISubmittedCustomInstancesManager submittedManager, ICustomInstanceConditionFactory instanceConditionFactory,
    IPrepareJsHelper prepareJsHelper, ICacheLogic cacheLogic)
    : base(viewActionsPresenter, viewController, objectController, layoutController, instanceViewController,
      instanceController, presaveInstanceResource, l10NProvider, permissionController, appearanceController,
      notificationController, actionController, filterController, periodicSyncWorker, filterCalculationService,
      serverTimeProvider, internetConnectionChecker, remoteSettingsController, searchBehaviourSettings,
      enterValueOperation, sendOperation, jsEnvironmentBuilder, jsUiActionsPresenter, jsBgActionsPresenter,
      submittedManager, instanceConditionFactory, prepareJsHelper, cacheLogic)
  {
  }

  /// <inheritdoc cref="Zenralix.Interfaces.Presenters.CustomViews.ICustomJsGlobalReferenceViewPresenter"/>
  ///<since>5.2.0</since>
  public Action<GlobalReferenceInfo> AddGlobalReferenceModelItem { get; set; }

  /// <summary>
  /// Returns at once; the callbacks are raised from the started task, not from the caller's thread.
  /// </summary>
  public void RequestModelsList(IList<ICustomFieldReferenceData> data)
  {
    Task.Factory.StartNew(() => RequestModelsListSync(data));
  }

  public void RequestGlobalReferenceItems(int coId, int viewId, string qualifier, string query)
  {
    // Stored before branching, so a later timer tick or a direct build always uses the newest
    // model, view and qualifier.
    _requestParamsHolder = new RequestParamsHolder(coId, viewId, qualifier, query);

    // query must be non-null. A non-empty query restarts the timer, which debounces typing. With
    // _charsCount 3, "ab" clears _query and stops the spinner without requesting; "abc" starts the
    // timer, whose tick builds the data.
    if (query.Length > 0)
    {
      _quickSearchTimer.Stop();

      if (query.Length < _charsCount)
      {
        _query = null;
        StopSearchSpinner();
        return;
      }

      _query = query;
      _quickSearchTimer.Start();
      StartSearchSpinner();
      return;
    }

    // An empty query clears quick-search state and builds the unfiltered list right away, with no
    // timer.
    StartSearchSpinner();
    ResetQuickSearchSettings();
    RequestToBuildViewData();
  }

  /// <summary>
  /// Empty: the titles here come only from the UpdateTitle calls in RequestModelsListSync and
  /// RequestToBuildViewData.
  /// </summary>
  protected override void BuildAndUpdateTitle()
  {
  }

  /// <summary>
  /// Runs when the debounce timer started in RequestGlobalReferenceItems fires.
  /// </summary>
  protected override void OnQuickSearchTimerElapsed(object sender, System.Timers.ElapsedEventArgs args)
  {
    RequestToBuildViewData();
  }

  /// <summary>
  /// Always false, so every update-permission check in the base sees this view as not updatable.
  /// </summary>
  protected override bool HasPermissionForUpdate()
  {
    return false;
  }

  private string GetModelName(int coId)
  {
    // Localized "object.name" for the object; the default is its stored Name, or an empty string
    // when no object has this id.
    return _l10NProvider.GetStringFor(coId, "object.name", _objectController.GetCustomObjectBy(coId)?.Name ?? string.Empty);
  }

  private void RequestModelsListSync(IList<ICustomFieldReferenceData> data)
  {
    UpdateTitle?.Invoke(_l10NProvider.GetStringFor("global_ref_choose_model_msg", "Click on a model below to see records"),
      null, false);
    // With reference data given, one item per entry in the given order, with its own view and
    // qualifier, and no visibility checks. Otherwise every visible, permitted object is listed
    // with a null qualifier and its first visible view.
    if (data.Count > 0)
    {
      foreach (var refData in data)
      {
        AddGlobalReferenceModelItem?.Invoke(new GlobalReferenceInfo
        {
          Name = GetModelName(refData.ReferenceCoId),
          ReferenceCoId = refData.ReferenceCoId,
          ReferenceViewId = refData.ReferenceViewId,
          Qualifier = refData.Qualifier
        });
      }
    }
    else
    {
      foreach (var co in GetSortedCustomObjects())
      {
        if (VisibleAndHasPermission(co, out var firstVisibleView))
        {
          AddGlobalReferenceModelItem?.Invoke(new GlobalReferenceInfo
          {
            Name = GetModelName(co.Id),
            ReferenceCoId = co.Id,
            ReferenceViewId = firstVisibleView.Id,
            Qualifier = null
          });
        }
      }
    }
  }
  

  /// <summary>
  /// Reads cached objects and syncs only when none are cached. The result starts as Granted, so no
  /// error is logged when no sync ran.
  /// </summary>
  private IOrderedEnumerable<CustomObject> GetSortedCustomObjects()
  {
    var customObjects = _objectController.GetCustomObjects();
    var result = new ResourceOperationResult(FakeId, ResourceAccess.Granted, "");

    if (customObjects.Count == 0)
    {
      result = _objectController.SyncCustomObjectsSync();
      customObjects = _objectController.GetCustomObjects();
    }

    if (result.Status != ResourceAccess.Granted)
    {
      Logger.Error("Error during sync CO for tab bar menu: " + result.ErrorMessage);
    }

    // Objects with Order 1, 5, 3 come out as 5, 3, 1 when GetCoEngine() is 2 or more, and as 1, 3,
    // 5 below that.
    return GetCoEngine() >= 2
      ? customObjects.OrderByDescending(o => o.Order)
      : customObjects.OrderBy(o => o.Order);
  }

  private bool VisibleAndHasPermission(CustomObject co, out CustomView view)
  {
    view = null;
    // Rejects both a null object and a system object.
    if (co is not { System: false })
      return false;

    // One JS environment serves the visibility rule, the access script, the Access permission and
    // the view scripts, and it is disposed on every return path. A null visibility rule or access
    // script counts as "true".
    var js = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(co.Id));
    if (!js.CalculateFunction(co.JsVisibilityRule ?? "true", false, false))
    {
      js.Dispose();
      return false;
    }

    if (!js.CalculateFunction(co.AccessScript ?? "true", false, false))
    {
      js.Dispose();
      return false;
    }


    // Checks run in this order and stop at the first false.
    if (!HasPermissionForAccess(co.Id, js))
    {
      js.Dispose();
      return false;
    }

    view = GetFirstVisibleView(co.Id, js);
    js.Dispose();

    // An object that passes every check but has no visible view is still left out.
    return view != null;
  }

  private CustomView GetFirstVisibleView(int coId, IJsEnvironment js)
  {
    var views = GetViews(coId);
    
    // Views are checked in the order GetViews gives. The && skips ScriptVisibilityRule when
    // ConditionScript is false.
    foreach (var view in views)
    {
      if (js.CalculateFunction(view.ConditionScript, false, false) &&
        js.CalculateFunction(view.ScriptVisibilityRule, false, false))
      {
        return view;
      }
    }
    
    return null;
  }
  
  private bool HasPermissionForAccess(int coId, IJsEnvironment js)
  {
    // Only the first permission whose Action equals the Access description counts. With no such
    // permission, access is granted.
    var accessPermission = GetPermissionsBy(coId)
      .FirstOrDefault(x => x.Action == PermissionNames.Access.GetDescription());
    return accessPermission is null || js.CalculateFunction(accessPermission.Rule, false, false);
  }

  private IEnumerable<CustomView> GetViews(int coId)
  {
    // Same pattern as GetSortedCustomObjects: sync only when no views are cached for coId, then
    // re-read.
    var views = _viewController.GetEntriesBy(coId);
    var folderResult = new ResourceOperationResult(FakeId, ResourceAccess.Granted, "");

    if (views.Count == 0)
    {
      folderResult = _viewController.SyncForCoBySync(coId);
      views = _viewController.GetEntriesBy(coId);
    }

    if (folderResult.Status != ResourceAccess.Granted)
    {
      Logger.Error($"Error during sync views for coId = {coId}: {folderResult.ErrorMessage}");
    }

    // Even after a failed sync, the filtered list, possibly empty, is returned. Only views of type
    // Custom are kept.
    return views.Where(v => v.ViewType == CustomViewType.Custom);
  }

  private void RequestToBuildViewData()
  {
    // Does nothing if no request has been stored, for example a timer tick before any
    // RequestGlobalReferenceItems call.
    if (_requestParamsHolder is null) return;
    
    // Title is the model name; subtitle is the record-selection prompt.
    UpdateTitle?.Invoke(GetModelName(_requestParamsHolder.RefCoId) ?? "", 
      _l10NProvider.GetStringFor("global_ref_choose_record_msg", "Click on a record to select"), false);
    
    RequestToBuildViewDataWithModes(_requestParamsHolder.RefCoId, _requestParamsHolder.RefViewId, _requestParamsHolder.Qualifier,
      null, false, true);
  }
}
