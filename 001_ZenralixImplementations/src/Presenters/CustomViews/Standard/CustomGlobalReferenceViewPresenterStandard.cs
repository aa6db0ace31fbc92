/*
 * Drives the screens for filling a global reference field, where the user first picks a target
 * object (a model) and then picks a record of it. RequestModelsList fills the model list,
 * OnModelSelected chooses the list view to open, and RequestGlobalReferenceItems stores the
 * request in _requestParamsHolder and starts building the record list. The base presenter then
 * calls GetInstancesIds and SyncNextCustomViewInstancesSync, which use server autocomplete pages
 * held in _referenceInstances. When offline, or when the server returns nothing, records are
 * instead found among locally saved instances, filtered by the reference qualifier and the search
 * text.
 */
using Zenralix.Implementations.Presenters.CustomViews.Standard.Beans;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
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
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Layouts.Controllers;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.Workers.PeriodicSync;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using System.Collections.Concurrent;

namespace Zenralix.Implementations.Presenters.CustomViews.Standard;

public class CustomGlobalReferenceViewPresenterStandard : CustomViewPresenterStandard, ICustomGlobalReferenceViewPresenter
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomGlobalReferenceViewPresenterStandard>();

    /// <summary>
    /// Layout id passed to GetLayout when the view has no layout, so the lookup still runs and any
    /// failure is caught and logged in GetVisibleLayoutFields.
    /// </summary>
    private const int FakeId = -1;

    /// <summary>
    /// Ids from the latest server autocomplete page. When it is non-empty, GetInstancesIds serves
    /// records from it. It is cleared for each new request, and its size sets how far the offset
    /// moves for the next page.
    /// </summary>
    private IList<int> _referenceInstances;

    public CustomGlobalReferenceViewPresenterStandard(ICustomViewActionsPresenter viewActionsPresenter, ICustomViewController viewController,
        ICustomObjectController objectController, ICustomLayoutController layoutController, ICustomInstanceViewController instanceViewController,
        ICustomInstanceController instanceController, IPresaveInstanceResource presaveInstanceResource, IL10NProvider l10NProvider,
        ICustomInstanceNotificationController notificationController, ICustomActionController actionController,
        ICustomPermissionController permissionController, ICustomAppearanceController appearanceController,
        ICustomFilterController filterController, IPeriodicSyncWorker periodicSyncWorker, 
        IFilterCalculationService filterCalculationService, IServerTimeProviderReadOnly serverTimeProvider,
        IInternetConnectionChecker internetConnectionChecker, IRemoteSettingsController remoteSettingsController, 
        ISearchBehaviourSettings searchBehaviourSettings, ICustomViewEnterValueOperation enterValueOperation,
        ICustomViewSendOperation sendOperation, IJsEnvironmentBuilder jsEnvironmentBuilder,
        IJsUiActionsPresenter jsUiActionsPresenter, IJsBgActionsPresenter jsBgActionsPresenter,
        ISubmittedCustomInstancesManager submittedManager, ICustomInstanceConditionFactory instanceConditionFactory,
        IPrepareJsHelper prepareJsHelper, ICacheLogic cacheLogic) : base(viewActionsPresenter, 
        viewController, 
        objectController,
        layoutController,
        instanceViewController, 
        instanceController,
        presaveInstanceResource,
        l10NProvider, 
        permissionController, 
        appearanceController,
        notificationController,
        actionController, 
        filterController, 
        periodicSyncWorker, 
        filterCalculationService,
        serverTimeProvider, 
        internetConnectionChecker,
        remoteSettingsController,
        searchBehaviourSettings,
        enterValueOperation,
        sendOperation,
        jsEnvironmentBuilder,
        jsUiActionsPresenter,
        jsBgActionsPresenter,
        submittedManager,
        instanceConditionFactory,
        prepareJsHelper,
        cacheLogic)
    {
        // Started as an empty list so the Count checks in GetInstancesIds and
        // SyncNextCustomViewInstancesSync work before any request has been made.
        _referenceInstances = new List<int>();
    }

    #region Properties
    /// <summary>
    /// Called once for each model that should appear in the model list built by
    /// RequestModelsListSync.
    /// </summary>
    public Action<ShortModelInfo> AddGlobalReferenceModelItem { get; set; }
    /// <summary>
    /// Called with the object, view, field and, when configured, the display format and qualifier
    /// that the record picker should open with.
    /// </summary>
    public Action<RelatedItemParams> OpenSelectGlobalRefRecord { get; set; }
    #endregion

    #region Public Methods
    /// <summary>
    /// The work is queued with Task.Factory.StartNew and not awaited, so this returns before any
    /// model item or title update is raised.
    /// </summary>
    public void RequestModelsList(int coId, int fieldId)
    {
        Task.Factory.StartNew(() => RequestModelsListSync(coId, fieldId));
    }

    /// <summary>
    /// Runs in a queued task that is not awaited. If the field defines a reference for the chosen
    /// object, that reference's own view, display format and qualifier are used. Otherwise the
    /// first visible list view of the object is found and used.
    /// </summary>
    public void OnModelSelected(int coId, int fieldId, int referenceCoId)
    {
        Task.Factory.StartNew(() =>
        {
            ShowSpinner?.Invoke();

            // The cast yields null when the field is missing or is not a global reference field,
            // and both cases give the same generic error.
            var field = GetFieldSafe(coId, fieldId) as ICustomFieldGlobalReference;

            if (field == null)
            {
                ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("unknown_error", "Unknown Error"));
                HideSpinner?.Invoke();
                return;
            }

            var reference = field.References.FirstOrDefault(x => x.ReferenceCoId == referenceCoId);
            if (reference == null)
            {
                // The environment is set up for the chosen object, so view scripts run in that
                // object's context before any record exists.
                var jsEnv = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(referenceCoId));
                var customView = GetFirstVisibleView(referenceCoId, jsEnv);
                if (customView == null)
                {
                    ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("unknown_error", "Unknown Error"));
                    HideSpinner?.Invoke();
                    return;
                }
                
                // With no configured reference there is no display format or qualifier to pass on,
                // so only the object, view and field are set.
                var relatedRefNewItem = new RelatedItemParams
                {
                    CoId = referenceCoId,
                    ViewId = customView.Id,
                    FieldId = fieldId,
                    FieldName = _l10NProvider.GetStringFor(coId, $"fields.{field.Id}.name", field.Name) ?? _l10NProvider.GetStringFor("unknown", "Unknown")
                };
                OpenSelectGlobalRefRecord?.Invoke(relatedRefNewItem);
                return;
            }
            
            var relatedRefItem = new RelatedItemParams
            {
                CoId = reference.ReferenceCoId,
                ViewId = reference.ReferenceViewId,
                FieldId = fieldId,
                FieldName = _l10NProvider.GetStringFor(coId, $"fields.{field.Id}.name", field.Name) ?? _l10NProvider.GetStringFor("unknown", "Unknown"),
                DisplayFormat = reference.DisplayFormat,
                Qualifier = reference.Qualifier
            };
            OpenSelectGlobalRefRecord?.Invoke(relatedRefItem);
        });
    }

    /// <summary>
    /// The query must not be null, because its Length is read. Each call clears the previous server
    /// page and restarts paging at offset 0 with the new query and the reference qualifier.
    /// </summary>
    public void RequestGlobalReferenceItems(FormParams parentForm, RelatedItemParams relatedData, string query)
    {
        _referenceInstances.Clear();

        _requestParamsHolder = new RequestParamsHolder(
            parentForm.CoId,
            parentForm.CiId,
            parentForm.ParentCoId,
            parentForm.ParentCiId,
            relatedData.FieldId,
            parentForm.FormId,
            relatedData.CoId,
            relatedData.ViewId,
            true,
            query,
            0,
            new List<int>(),
            false,
            parentForm.FormItems,
            relatedData.Qualifier);
    
        // A non-empty query is debounced: the timer restarts on every keystroke, and only its
        // Elapsed event rebuilds the list. Queries shorter than _charsCount cancel the search, so
        // with _charsCount of 3, typing "ab" clears _query and stops the spinner without a
        // request.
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
        }
        else
        {
            // An empty query skips the timer and builds the unfiltered list at once.
            StartSearchSpinner();
            ResetQuickSearchSettings();
        
            RequestToBuildViewData();
        }
    
        return;
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// Moves to the next page by adding the size of the last page to the offset. With a 20-id first
    /// page at offset 0, the next request uses offset 20. Offline, the offset still moves, but no
    /// request is made and the old ids stay.
    /// </summary>
    protected override void SyncNextCustomViewInstancesSync()
    {
        if (_requestParamsHolder == null)
        {
            return;
        }

        // The offset has to move before RequestAutocomplete runs, because that call reads the
        // offset from the holder.
        _requestParamsHolder.IncreaseOffsetBy(_referenceInstances.Count);
        
        if (IsOffline)
        {
            return;
        }

        _referenceInstances = RequestAutocomplete();
    }

    /// <summary>
    /// The flag is true when ids come from server autocomplete and false when they come from local
    /// storage. The server is tried first when online, and an empty server result, including a
    /// failed request, falls back to the local search.
    /// </summary>
    protected override Tuple<IList<int>, bool> GetInstancesIds(SortCondition sortCondition)
    {
        if (_referenceInstances.Count > 0)
        {
            return Tuple.Create(TakeCurrentRecords(), true);
        }
        
        if (IsOffline)
        {
            return GetInstancesIdsLocally(sortCondition);
        }
        
        _referenceInstances = RequestAutocomplete();
        if (_referenceInstances.Count > 0)
        {
            return Tuple.Create(TakeCurrentRecords(), true);
        }
        
        return GetInstancesIdsLocally(sortCondition);
    }

    /// <summary>
    /// Left empty so the base title logic does not overwrite the titles set by
    /// RequestModelsListSync and RequestToBuildViewData.
    /// </summary>
    protected override void BuildAndUpdateTitle()
    {
        
    }

    /// <summary>
    /// Fires after the debounce interval started in RequestGlobalReferenceItems and builds the list
    /// using the query already stored in _requestParamsHolder.
    /// </summary>
    protected override void OnQuickSearchTimerElapsed(object sender, ElapsedEventArgs args)
    {
        RequestToBuildViewData();
    }

    /// <summary>
    /// Always returns false, so records shown in this picker are never treated as updatable.
    /// </summary>
    protected override bool HasPermissionForUpdate()
    {
        return false;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Uses the object's stored name, or an empty string when the object is unknown, as the
    /// fallback for the localized name.
    /// </summary>
    private string GetModelName(int coId)
    {
        var localName = _objectController.GetCustomObjectBy(coId)?.Name ?? string.Empty;
        return _l10NProvider.GetStringFor(coId, "object.name", localName);
    }

    /// <summary>
    /// Shows a loading title first, then the field name with an instruction. A field with
    /// configured references lists exactly those objects in their configured order. A field with no
    /// references lists every sorted object that passes VisibleAndHasPermission.
    /// </summary>
    private void RequestModelsListSync(int coId, int fieldId)
    {
        UpdateTitle?.Invoke(_l10NProvider.GetStringFor("loading", "Loading..."), string.Empty, false);
        
        var field = GetFieldSafe(coId, fieldId) as ICustomFieldGlobalReference;

        if (field == null)
        {
            ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("unknown_error", "Unknown Error"));
            return;
        }
        var fieldName = _l10NProvider.GetStringFor(coId, $"fields.{field.Id}.name", field.Name) ?? _l10NProvider.GetStringFor("unknown", "Unknown");
        UpdateTitle?.Invoke(fieldName, _l10NProvider.GetStringFor("global_ref_choose_model_msg", "Click on a model below to see records"), false);

        if (field.References.Count > 0)
        {
            foreach (var reference in field.References)
            {
                AddGlobalReferenceModelItem?.Invoke(new ShortModelInfo(GetModelName(reference.ReferenceCoId), reference.ReferenceCoId));
            }
        }
        else
        {
            foreach (var customObject in GetSortedCustomObjects())
            {
                if (VisibleAndHasPermission(customObject))
                {
                    AddGlobalReferenceModelItem?.Invoke(new ShortModelInfo(GetModelName(customObject.Id), customObject.Id));
                }
            }
        }
    }

    /// <summary>
    /// Reads objects from local storage and syncs from the server only when none are stored. The
    /// result starts as SUCCESSFUL, so an error is logged only when that sync actually ran and
    /// failed.
    /// </summary>
    private IOrderedEnumerable<CustomObject> GetSortedCustomObjects()
    {
        var customObjects = _objectController.GetCustomObjects();

        ResourceOperationResult result = new ResourceOperationResult(-1, ResourceAccess.SUCCESSFUL, string.Empty);
        if (customObjects.Count == 0)
        {
            result = _objectController.SyncCustomObjectsSync();
            customObjects = _objectController.GetCustomObjects();
        }

        if (result.Status != ResourceAccess.SUCCESSFUL)
        {
            Logger.Error($"Error during sync CO for tab bar menu: {result.ErrorMessage}");
        }

        // The sort direction depends on the engine version: at 2 or above the highest Order comes
        // first, below 2 the lowest does.
        return GetCoEngine() >= 2f ? customObjects.OrderByDescending(o => o.Order) : customObjects.OrderBy(o => o.Order);
    }

    /// <summary>
    /// Null and system objects are rejected at once. The checks then run in order in one JS
    /// environment for the object: visibility rule, access script, access permission, and finally
    /// whether any list view is visible. A missing rule or script counts as "true". The environment
    /// is disposed on every return path.
    /// </summary>
    private bool VisibleAndHasPermission(CustomObject co)
    {
        if (co == null || co.System)
        {
            return false;
        }
        
        var jsEnv = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(co.Id));

        var isObjectVisible = jsEnv.CalculateFunction(co.JsVisibilityRule ?? "true", false, false);
        if (!isObjectVisible)
        {
            jsEnv.Dispose();
            return false;
        }

        var isHideCondition = jsEnv.CalculateFunction(co.AccessScript ?? "true", false, false);
        if (!isHideCondition)
        {
            jsEnv.Dispose();
            return false;
        }
        
        var isPermissionSatisfied = HasPermissionForAccess(co.Id, jsEnv);
        if (!isPermissionSatisfied)
        {
            jsEnv.Dispose();
            return false;
        }
        
        var firstVisibleView = GetFirstVisibleView(co.Id, jsEnv);
        jsEnv.Dispose();
        return firstVisibleView != null;
    }
    
    /// <summary>
    /// Views are tried in the order GetViews returns them. A view is chosen only if both its
    /// condition script and its visibility rule evaluate to true, and null is returned when none
    /// qualifies.
    /// </summary>
    private CustomView GetFirstVisibleView(int coId, IJsEnvironment js)
    {
        foreach (var view in GetViews(coId))
        {
            var isConditionSatisfied = js.CalculateFunction(view.ConditionScript, false, false);
            if (!isConditionSatisfied)
            {
                continue;
            }
                    
            var isViewVisible = js.CalculateFunction(view.ScriptVisibilityRule, false, false);
            if (isViewVisible)
            {
                return view;
            }
        }

        return null;
    }

    /// <summary>
    /// An object with no access permission entry is open to everyone. Otherwise the permission's
    /// rule is evaluated in the given environment.
    /// </summary>
    private bool HasPermissionForAccess(int coId, IJsEnvironment js)
    {
        var permission = GetPermissionsBy(coId).FirstOrDefault(x => x.Action == PermissionNames.Access.GetDescription());
        return permission == null || js.CalculateFunction(permission.Rule, false, false);
    }

    /// <summary>
    /// Uses the same pattern as GetSortedCustomObjects: sync only when nothing is stored locally,
    /// and log only a sync that ran and failed. Only list-type views are returned.
    /// </summary>
    private IEnumerable<CustomView> GetViews(int coId)
    {
        var views = _viewController.GetEntriesBy(coId);
        ResourceOperationResult resourceOperationResult = new(-1, ResourceAccess.SUCCESSFUL, string.Empty);
        if (views.Count == 0)
        {
            resourceOperationResult = _viewController.SyncForCoBySync(coId);
            views = _viewController.GetEntriesBy(coId);
        }

        if (resourceOperationResult.Status != ResourceAccess.SUCCESSFUL)
        {
            Logger.Error($"Error during sync views for coId = {coId}: {resourceOperationResult.ErrorMessage}");
        }

        return views.Where(v => v.ViewType == CustomViewType.List);
    }

    /// <summary>
    /// Sets the title to "field name: referenced object name" and then asks the base presenter to
    /// build the list for the reference object and view. The field may be null here, in which case
    /// the localization key has no id and no fallback name.
    /// </summary>
    private void RequestToBuildViewData()
    {
        if (_requestParamsHolder == null)
        {
            return;
        }
        
        var field = GetFieldSafe(_requestParamsHolder.CoId, _requestParamsHolder.FieldId);
        var currentModelName = _l10NProvider.GetStringFor(_requestParamsHolder.CoId, $"fields.{field?.Id}.name", field?.Name) ?? _l10NProvider.GetStringFor("unknown", "Unknown");
        UpdateTitle?.Invoke($"{currentModelName}: {GetModelName(_requestParamsHolder.RefCoId)}", _l10NProvider.GetStringFor("global_ref_choose_record_msg", "Click on a record to select"), false);
        
        RequestToBuildViewDataWithModes(_requestParamsHolder.RefCoId, _requestParamsHolder.RefViewId, string.Empty, null);
    }
    
    /// <summary>
    /// Asks the server for one page of up to RecordsLimit ids, starting at the holder's offset. The
    /// form items are passed as autocomplete parameters. Any exception from the server call is
    /// logged and gives an empty list, which makes GetInstancesIds fall back to local data.
    /// </summary>
    private IList<int> RequestAutocomplete()
    {
        var autocompleteParams = _requestParamsHolder.FormItems.Cast<IAutocompleteDynamicParam>().ToList();
        IList<CustomReferenceInstance> instances;
        try
        {
            instances = _instanceController.GetAutocompleteInstancesSync(
                _requestParamsHolder.CoId,
                _requestParamsHolder.CiId,
                autocompleteParams,
                _requestParamsHolder.FieldId,
                _requestParamsHolder.RefCoId,
                _requestParamsHolder.RefViewId,
                _requestParamsHolder.Query,
                _requestParamsHolder.Offset,
                RecordsLimit
            );
        }
        catch (Exception e)
        {
            Logger.Error($"{e.Message} {e.StackTrace}", e);
            instances = new List<CustomReferenceInstance>();
        }

        return instances.Select(instance => instance.Id).ToList();
    }

    /// <summary>
    /// Drops ids already shown in any view section, so a page never repeats a record, and keeps at
    /// most RecordsLimit of the rest. For a positive reference object, ids not yet stored locally
    /// are synced. For example, with records [5, 6, 7] and only 5 and 7 stored, 6 is synced.
    /// </summary>
    private IList<int> TakeCurrentRecords()
    {
        var records = _referenceInstances
            .Where(x => !ViewSections.Any(y => y.Items.Select(z => z.InstanceId).Contains(x))) 
            .Take(RecordsLimit)
            .ToList();
        
        if (_requestParamsHolder.RefCoId > 0)
        {
            var specifiedInstances = _instanceController.GetSpecifiedInstances(records, _requestParamsHolder.RefCoId);
            if (specifiedInstances.Count < records.Count)
            {
                var missingInstances = records.Where(x => !specifiedInstances.Select(y => y.Id).Contains(x)).ToList();
                _instanceController.SyncInstancesForSync(missingInstances, _requestParamsHolder.RefCoId, RecordsLimit);
            }
        }

        return records;
    }

    /// <summary>
    /// A sort order is applied only when a sort condition is given, its direction is not DoNotSort
    /// and its field resolves. The qualifier is simplified against the parent form's context before
    /// local records are filtered with it.
    /// </summary>
    private Tuple<IList<int>, bool> GetInstancesIdsLocally(SortCondition sortCondition)
    {
        var field = sortCondition is { Direction: not LayoutSortOrder.DoNotSort } ? GetFieldSafe(_coId, sortCondition.Field.Id) : null;
        var orderConditions = field == null ? new List<ICondition>() : new List<ICondition>{CreateOrderCondition(sortCondition, field)};
        var qualifier = SimplifyQualifier(_requestParamsHolder.Qualifier);

        var instances = GetAllSavedRecords(_requestParamsHolder.RefCoId, _requestParamsHolder.RefViewId, qualifier, _requestParamsHolder.Query, orderConditions);
        return Tuple.Create(instances, false);
    }

    private ICondition CreateOrderCondition(SortCondition sortCondition, ICustomField sortField)
    {
        return _instanceConditionFactory.CreateOrderCondition(sortField.Alias,
            sortCondition.Direction.Equals(LayoutSortOrder.Asc), IsNumberType(sortField));
    }

    private string SimplifyQualifier(string qualifier)
    {
        return _filterCalculationService.Simplify(qualifier, _requestParamsHolder.CoId, _requestParamsHolder.CiId, _requestParamsHolder.ParentCoId,
            _requestParamsHolder.ParentCiId, _requestParamsHolder.FormItems.Cast<IJsFieldData>().ToArray());
    }
    
    /// <summary>
    /// GetVisibleLayoutFields must run first, because it sets _coId to the reference object that
    /// the local query and instance lookups below read. An instance is kept when it passes the
    /// qualifier and at least one of its searchable parameters matches the query. If nothing is
    /// found, a message asks the user to go online.
    /// </summary>
    private IList<int> GetAllSavedRecords(int coId, int viewId, string qualifier, string query, IList<ICondition> conditions)
    {
        var visibleFields = GetVisibleLayoutFields(coId, viewId);
        var fields = _fieldsCache.GetFieldsBy(coId);
        var visibleFieldsWhole = fields.Where(x => visibleFields.Contains(x.Id)).ToList();
        
        var localRecords = _instanceController.GetModel().GetLocalInstancesBy(_coId, conditions);
        // Whether the qualifier needs per-instance evaluation is decided once. When it does not, a
        // single precomputed answer is applied to every instance.
        var isDependQualifierOfFields = IsDependQualifierOfFields(qualifier, fields, out var isSuitWithoutFields);
        
        var result = new List<int>();
        foreach (var instanceId in localRecords)
        {
            var instance = _instanceController.GetInstanceBy(_coId, instanceId);
            if (instance == null)
            {
                continue;
            }

            var isSuitableQualifier = isDependQualifierOfFields ? IsSuit(qualifier, instance, fields) : isSuitWithoutFields;
            if (!isSuitableQualifier)
            {
                continue;
            }

            foreach (var dynParam in instance.DynamicParams)
            {
                // Only parameters shown in the list layout are searched. When the layout yields no
                // visible fields, every parameter is searched.
                if (visibleFields.Count > 0 && !visibleFields.Any(x => x == dynParam.Id))
                {
                    continue;
                }

                var currentField = visibleFieldsWhole.FirstOrDefault(x => x.Id == dynParam.Id);
                if (IsSuitableRequest(query, dynParam, currentField))
                {
                    result.Add(instance.Id);
                    // One matching parameter is enough, so the search stops to avoid adding the
                    // same instance twice.
                    break;
                }
            }
        }

        if (result.Count == 0)
        {
            ShowErrorMessage?.Invoke(_l10NProvider.GetStringFor("no_locally_stored_data", "There is no locally stored data. Please switch to online mode"));
        }

        return result;
    }

    /// <summary>
    /// Sets the shared _coId and _viewId so GetView and GetLayout read the reference view. Only
    /// cells that are visible and bound to a field count. Any error while reading the view or
    /// layout is logged and leaves the list empty, which means every parameter is searched.
    /// </summary>
    private IList<int> GetVisibleLayoutFields(int coId, int viewId)
    {
        _coId = coId;
        _viewId = viewId;

        var visibleFields = new List<int>();
        try
        {
            var view = GetView();
            var layout = GetLayout(view.Layout?.Id ?? FakeId);
            foreach (var cell in layout.ListCell)
            {
                if (cell.Type == LayoutCellVisibilityType.Visible && cell.Field != null)
                {
                    visibleFields.Add(cell.Field.Id);
                }
            }   
        }
        catch (Exception e)
        {
            Logger.Error($"{e.Message} {e.StackTrace}", e);
        }
        return visibleFields;
    }

    /// <summary>
    /// The out value matters only when the qualifier does not depend on fields. In that case the
    /// qualifier is evaluated without an instance, and a null or empty qualifier counts as
    /// suitable, so every instance passes.
    /// </summary>
    private bool IsDependQualifierOfFields(string qualifier, IList<ICustomField> customFields, out bool isSuitWithoutFields)
    {
        var result = IsDependQualifierOfFields(qualifier, customFields);
        isSuitWithoutFields = !result && IsSuit(qualifier);
        return result;
    }

    /// <summary>
    /// Any non-empty qualifier returns true at once, because the loop breaks on its first pass. The
    /// alias check is reached only for a null or empty qualifier.
    /// </summary>
    private static bool IsDependQualifierOfFields(string qualifier, IList<ICustomField> customFields)
    {
        var result = !string.IsNullOrEmpty(qualifier);
        foreach (var customField in customFields)
        {
            if (result)
            {
                break;
            }

            result |= qualifier?.Contains(customField.Alias) ?? false;
        }

        return result;
    }

    /// <summary>
    /// Null or empty qualifiers pass. If evaluation throws, the error is logged and the result is
    /// false.
    /// </summary>
    private bool IsSuit(string qualifier)
    {
        try
        {
            return string.IsNullOrEmpty(qualifier) || _filterCalculationService.IsSuit(qualifier);
        }
        catch (Exception e)
        {
            Logger.Error($"IsSuit for '{qualifier}' throws {e.Message} {e.StackTrace}", e);
            return false;
        }
    }

    /// <summary>
    /// Evaluated for one instance with its field definitions. An evaluation error is logged and
    /// excludes that instance instead of stopping the whole search.
    /// </summary>
    private bool IsSuit(string qualifier, CustomInstance instance, IList<ICustomField> fields)
    {
        try
        {
            return string.IsNullOrEmpty(qualifier) || _filterCalculationService.IsSuit(qualifier, instance, fields);
        }
        catch (Exception e)
        {
            Logger.Error($"IsSuit for '{qualifier}' throws {e.Message} {e.StackTrace}", e);
            return false;
        }
    }

    /// <summary>
    /// An empty query matches everything. Otherwise the raw value, then the default value's name,
    /// text and id are checked in turn.
    /// </summary>
    private bool IsSuitableRequest(string query, CustomDynamicParam dynParam, ICustomField field)
    {
        if (string.IsNullOrEmpty(query))
        {
            return true;
        }
        
        if (dynParam.Value.ContainsSafe(query))
        {
            return true;
        }
        
        if (dynParam.DefaultValue != null && 
            (dynParam.DefaultValue.Name.ContainsSafe(query) || dynParam.DefaultValue.Text.ContainsSafe(query) ||
             dynParam.DefaultValue.Id.ToString().ContainsSafe(query)))
        {
            return true;
        }
        
        // For boolean fields the stored value is turned into the words shown to the user, so value
        // "true" with query "Ye" matches "Yes". Convert.ToBoolean accepts only "True" or "False"
        // text, ignoring case.
        if (!string.IsNullOrEmpty(dynParam.Value) && field != null && field.FieldType == CustomFieldType.Boolean)
        {
            return (Convert.ToBoolean(dynParam.Value) ? "Yes" : "No").ContainsSafe(query);
        }
        
        return false;
    }
    #endregion
}
