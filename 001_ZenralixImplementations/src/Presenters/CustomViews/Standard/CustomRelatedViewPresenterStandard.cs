/*
 * Presents a list of instances related to a parent instance, built on the standard custom view
 * presenter. The parent context (object id, view id, parent instance id, related id, parent object
 * id, parent field id) is stored into base-class fields, and the sync and lookup overrides route
 * through the instance-view controller's related-view calls. RequestToBuildRelatedViewData must
 * run first: it stores that context, then on a background task syncs the first page and calls
 * BuildViewData. LoadNextRelatedViewInstances pages on from the number of items already shown.
 * Offline, when no instance view is found, instance ids come from local storage, filtered by sort
 * and parent-field conditions.
 */
using Zenralix.Implementations.Presenters.CustomViewActions.Standard;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Layouts.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.Services;
using Zenralix.Interfaces.Components.Workers.PeriodicSync;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Presenters;
using Zenralix.Interfaces.Presenters.PresenterItems;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Thread = System.Threading.Thread;

namespace Zenralix.Implementations.Presenters.CustomViews.Standard;

public class CustomRelatedViewPresenterStandard : CustomViewPresenterStandard, ICustomRelatedViewPresenter
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomRelatedViewPresenterStandard>();

    public CustomRelatedViewPresenterStandard(ICustomViewActionsPresenter viewActionsPresenter,
        ICustomViewController viewController,
        ICustomLayoutController layoutController,
        ICustomInstanceViewController instanceViewController,
        ICustomInstanceController instanceController,
        IPresaveInstanceResource presaveInstanceResource,
        IL10NProvider l10NProvider,
        ICustomInstanceNotificationController notificationController,
        ICustomActionController actionController,
        ICustomPermissionController permissionController,
        ICustomObjectController objectController,
        ICustomAppearanceController appearanceController,
        ICustomFilterController filterController,
        IPeriodicSyncWorker periodicSyncWorker,
        IFilterCalculationService filterCalculationService,
        IServerTimeProviderReadOnly serverTimeProvider,
        IInternetConnectionChecker internetConnectionChecker,
        IRemoteSettingsController remoteSettingsController,
        ISearchBehaviourSettings searchBehaviourSettings,
        ICustomViewEnterValueOperation enterValueOperation,
        ICustomViewSendOperation sendOperation,
        IJsEnvironmentBuilder jsEnvironmentBuilder,
        IJsUiActionsPresenter jsUiActionsPresenter,
        IJsBgActionsPresenter jsBgActionsPresenter,
        ISubmittedCustomInstancesManager submittedManager,
        ICustomInstanceConditionFactory instanceConditionFactory,
        IPrepareJsHelper prepareJsHelper,
        ICacheLogic cacheLogic)
        : base(viewActionsPresenter, viewController, objectController, layoutController, instanceViewController,
            instanceController, presaveInstanceResource, l10NProvider, permissionController, appearanceController,
            notificationController, actionController, filterController, periodicSyncWorker, filterCalculationService,
            serverTimeProvider, internetConnectionChecker, remoteSettingsController, searchBehaviourSettings,
            enterValueOperation,
            sendOperation, jsEnvironmentBuilder, jsUiActionsPresenter, jsBgActionsPresenter, submittedManager,
            instanceConditionFactory, prepareJsHelper, cacheLogic)
    {
    }
        
    /// <summary>
    /// Relation identifier passed to every server sync of the related view. It is set only in
    /// RequestToBuildRelatedViewData, so every other method uses whatever value the last request
    /// stored.
    /// </summary>
    private long _relatedId;

    /// <summary>
    /// The parameters are copied into fields before the task starts, because the task and every
    /// later override read those fields rather than arguments.
    /// </summary>
    public void RequestToBuildRelatedViewData(int coId, int viewId, int parentCiId, long relatedId, int parentCoId, int parentFieldId)
    {
        Logger.Debug($"RequestToBuildRelatedViewData start");
        ResetQuickSearchSettings();
        ShowSpinner();
        _coId = coId;
        _viewId = viewId;
        _parentCiId = parentCiId;
        _relatedId = relatedId;
        _parentCoId = parentCoId;
        _parentFieldId = parentFieldId;
        _actionViewMode = new CustomActionViewMode { RelatedView = true };
        InvalidateActiveBuilds();
        // Emptying ViewSections restarts the paging offset (the sum of section item counts) at
        // zero for the new parent, so the next page is not counted from the previous related view.
        ViewSections.Clear();
        // Cleared so that LoadNextRelatedViewInstances returns early while this first load is
        // pending.
        _isNetOperationComplete = false;
        Task.Factory.StartNew(() =>
        {
            // Offset 0 fetches the first page. BuildViewData runs only after the sync call
            // returns, on the same background task.
            _instanceViewController.SyncRelatedInstanceViewFromServerByOffsetSync(_relatedId, _coId, _parentCiId, _parentCoId, _parentFieldId, 0);
            BuildViewData();
        });
    }

    public void LoadNextRelatedViewInstances()
    {
        // Runs before the guard, so a pending edited row is still handled when the page load
        // itself is skipped.
        SendLastEditedRowIfNeed(false);
        if (!_isNetOperationComplete) return;
        // The flag is cleared before the task starts, so a second call made during the load
        // returns at the guard instead of starting a duplicate request.
        _isNetOperationComplete = false;
        Task.Factory.StartNew(() =>
        {
            LoadNextRelatedViewInstancesSync();
            BuildViewData();
        });
    }
        
    /// <summary>
    /// Looks the object up locally. On a miss it forces a high-priority object sync and retries
    /// once; if the object is still absent it throws a localized message ending with the id.
    /// </summary>
    private CustomObject GetCustomObject()
    {
        var co = _objectController.GetCustomObjectBy(_coId);
        if (co == null)
        {
            _objectController.SyncCustomObjectsSync(ResourcePriority.High);
            co = _objectController.GetCustomObjectBy(_coId);
            if (co == null) throw new Exception(_l10NProvider.GetStringFor("cant_find_co_by_id", "Can't find CustomObject with specif id =") + $" {_coId}");
        }
        return co;
    }

    private void LoadNextRelatedViewInstancesSync()
    {
        // The offset is the total number of items across all sections. For example, sections
        // holding 20 and 5 items give offset 25, so the next page starts after the 25 rows already
        // shown.
        _instanceViewController.SyncNextRelatedInstanceViewFromServerByOffsetSync(_relatedId, _coId, _parentCiId, _parentCoId, _parentFieldId, ViewSections.Sum(x => x.Items.Count), 0);
    }
        
    /// <summary>
    /// Builds at most two local query conditions. An order condition is added only when the sort
    /// direction is not Default and the sort field exists among the object's fields. An equality
    /// condition ties the parent field's alias to _parentCiId; if that field is not found, no
    /// parent filter is added.
    /// </summary>
    private List<ICondition> GetOfflineConditions(SortCondition sortCondition)
    {
        var currentFields = _fieldsCache.GetFieldsBy(_coId);
        var conditions = new List<ICondition>();
        if (sortCondition != null && sortCondition.Direction != LayoutSortOrder.Default)
        {
            var newOrder = currentFields.FirstOrDefault(x => x.Id == sortCondition.Field.Id);
            if (newOrder != null) 
                conditions.Add(_instanceConditionFactory.CreateOrderCondition(newOrder.Alias, sortCondition.Direction == LayoutSortOrder.Ascending, IsNumberType(newOrder)));
        }
        var parentWhere = currentFields.FirstOrDefault(x => x.Id == _parentFieldId)?.Alias;
        if (!string.IsNullOrEmpty(parentWhere)) 
            conditions.Add(_instanceConditionFactory.CreateEqualCondition(parentWhere, _parentCiId));
        return conditions;
    }
        
    protected override void SyncCustomViewWithoutUpdateSync()
    {
        Logger.Debug("SyncCustomViewWithoutUpdateSync start");
        // The base sync runs first. The related view is then refreshed from offset 0 before its
        // instances are checked.
        base.SyncCustomViewWithoutUpdateSync();
        _instanceViewController.SyncRelatedInstanceViewFromServerByOffsetSync(_relatedId, _coId, _parentCiId, _parentCoId, _parentFieldId, 0);
        var instanceView = _instanceViewController.GetInstanceView(_coId, _viewId);
        // Without an instance view there is nothing to compare, so no instance sync is requested.
        if (instanceView == null) return;
        var instanceIds = new List<int>();
        instanceView.ListGroups.ToList().ForEach(ciGroup =>
        {
            ciGroup.ListCustomInstance.ToList().ForEach(instance =>
            {
                var ci = _instanceController.GetInstanceBy(_coId, instance.Id);
                // Collects ids that are missing locally or whose stored Time differs from the
                // view's LastUpdateTime. For example, if the view lists ids 5 and 7, 5 is stored
                // with a matching time and 7 is absent, only 7 is synced.
                if (ci == null || ci.Time != instance.LastUpdateTime) instanceIds.Add(instance.Id);
            });
        });
        _instanceController.SyncInstancesForSync(instanceIds, _coId, RecordsLimit);
    }

    protected override CustomInstanceView GetInstanceView()
    {
        Logger.Debug($"GetInstanceView start");
        // The first attempt is purely local and uses the current quick-search query. Only on a
        // miss is the server contacted.
        var localCiv = _instanceViewController.GetRelatedInstanceView(_viewId, _coId, _parentCiId, _parentCoId, _parentFieldId, _query, 0);
        if (localCiv != null) return localCiv;
        Logger.Error($"Related view with id = {_viewId} is null"); 
        // The server sync carries _query, so the retry below looks for the view matching the same
        // search.
        _instanceViewController.SyncRelatedInstanceViewFromServerByOffsetSync(_relatedId, _coId, _parentCiId, _parentCoId, _parentFieldId, 0, _query);
        localCiv = _instanceViewController.GetRelatedInstanceView(_viewId, _coId, _parentCiId, _parentCoId, _parentFieldId, _query, 0);
        // Offline, the lookup falls back to a null query, which returns a locally stored view not
        // tied to the current search text.
        if (localCiv == null && IsOffline) 
            localCiv = _instanceViewController.GetRelatedInstanceView(_viewId, _coId, _parentCiId, _parentCoId, _parentFieldId, null, 0);
        if (localCiv == null)
        {
            Logger.Error($"Can't find related InstanceView with specif id = {_viewId}");
            throw new Exception(_l10NProvider.GetStringFor("cant_find_instance_view_with_specif_id", "Can't find InstanceView with specif id =") + $" {_viewId}");
        }

        return localCiv;
    }
        
    /// <summary>
    /// Re-syncs the first page with the current query on a background task, then rebuilds. Unlike
    /// RequestToBuildRelatedViewData, it does not clear sections or the network flag here.
    /// </summary>
    protected override void OnQuickSearchTimerElapsed(object sender, ElapsedEventArgs args)
    {
        Task.Factory.StartNew(() =>
        {
            _instanceViewController.SyncRelatedInstanceViewFromServerByOffsetSync(_relatedId, _coId, _parentCiId, _parentCoId, _parentFieldId, 0, _query);
            BuildViewData();
        });
    }

    protected override void BuildAndUpdateTitle()
    {
        try
        {
            var customObject = GetCustomObject();
            var customView = GetView();
            // If localization yields null for the plural name, the label falls back to the
            // localized "Unknown".
            var customObjectLabel = _l10NProvider.GetStringFor(customObject?.Id ?? _coId, "object.plural", customObject?.Plural) ?? _l10NProvider.GetStringFor("unknown", "Unknown");
            var viewTitle = _l10NProvider.GetStringFor(customObject?.Id ?? _coId, $"views.{customView?.Id}.name", customView?.Name);
            var isEditable = customView?.IsEditable ?? true;
            // Editability defaults to the view's IsEditable, or true. When GetCoEngine() is above
            // 1, the view's CellEditCondition is evaluated through _js instead, giving true when
            // _js is null.
            if (GetCoEngine() > 1) isEditable = _js?.CalculateFunction(customView?.CellEditCondition ?? string.Empty) ?? true;

            UpdateTitle(viewTitle, "[" + customObjectLabel + "]", isEditable);
        }
        catch (Exception e)
        {
            // Any failure, including the exception from GetCustomObject, produces an "Unknown"
            // title marked not editable.
            Logger.Error(e.Message + " " + e.StackTrace, e);
            UpdateTitle(_l10NProvider.GetStringFor("unknown", "Unknown"), string.Empty, false);
        }
    }

    /// <summary>
    /// Returns the instance ids and a flag that is true when they came from GetInstances and false
    /// when they were read locally or an error occurred.
    /// </summary>
    protected override Tuple<IList<int>, bool> GetInstancesIds(SortCondition sortCondition)
    {
        try
        {
            var civ = GetInstanceViewSafe();
            // When a view is found or the device is online, the ids come from GetInstances. Only
            // the offline case with no view uses the local query below.
            if (civ != null || !IsOffline) return Tuple.Create<IList<int>, bool>(GetInstances(civ), true);
            var conditionsForOffline = GetOfflineConditions(sortCondition);
            var instancesIds = _instanceController.GetModel().GetLocalInstancesBy(_coId, conditionsForOffline);
            Logger.Debug($"GetInstancesIds locally for coId '{_coId}', ids '{string.Join(",", instancesIds)}'");
            return Tuple.Create<IList<int>, bool>(instancesIds, false);
        }
        catch (Exception e)
        {
            Logger.Error(e.Message + " " + e.StackTrace, e);
            // An error yields an empty list and false rather than propagating.
            return Tuple.Create<IList<int>, bool>(new List<int>(), false);
        }
    }
}
