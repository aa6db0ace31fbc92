/*
 * Supplies the candidate list for a reference field and can also show that list as a grid. A
 * request resolves the ICustomFieldReferenceToList field on the caller's object. It then points
 * _coId/_viewId at the referenced object and _parentCoId/_parentCiId at the caller. Candidates
 * come from the server through GetRtlInstancesSync, or from locally stored instances filtered by
 * qualifier, view filter and dependent form values. The latest request is kept in
 * _requestParamsHolder so that the quick-search timer can replay it, and the local helpers read
 * form items and parent context from it. CalculatePermissionForCreate runs on a background task
 * and sets _js and _permissions, which HasPermissionForCreate reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Zenralix.Implementations.Presenters.CustomViews.Standard.Beans;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Filters.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.Layouts.Controllers;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.Utils.Helpers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.Workers.PeriodicSync;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.CustomViews.Beans;
using Zenralix.Interfaces.Presenters.CustomViews.EventsArgs;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;

namespace Zenralix.Implementations.Presenters.CustomViews.Standard;

public class CustomRtlViewPresenterStandard : CustomViewPresenterStandard, ICustomRtlViewPresenter
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomRtlViewPresenterStandard>();
    /// <summary>
    /// Ids of the referenced instances shown by the grid. RequestRtlItemsNow replaces the list on
    /// each request. FillLayoutWithData and SyncReferenceInstances read it.
    /// </summary>
    private IList<int> _referenceInstances;

    public CustomRtlViewPresenterStandard(ICustomViewActionsPresenter customViewActionsPresenter, ICustomViewController customViewController,
        ICustomLayoutController customLayoutController, ICustomInstanceViewController customInstanceViewController,
        ICustomInstanceController customInstanceController, IPresaveInstanceResource presaveInstanceResource,
        IL10NProvider l10NProvider, ICustomInstanceNotificationController notificationController,
        ICustomObjectController objectController, ICustomPermissionController customPermissionController,
        ICustomAppearanceController appearanceController, ICustomActionController actionController,
        ICustomFilterController filterController, IJsEnvironmentBuilder jsEnvironmentBuilder,
        IPeriodicSyncWorker periodicSyncWorker, IFilterCalculationService filterCalculationService,
        IServerTimeProviderReadOnly serverTimeProvider, IInternetConnectionChecker internetConnectionChecker,
        IRemoteSettingsController remoteSettingsController, ISearchBehaviourSettings searchBehaviourSettings,
        ICustomViewEnterValueOperation enterValueOperation, ICustomViewSendOperation sendOperation, IJsUiActionsPresenter jsUiActionsPresenter,
        IJsBgActionsPresenter jsBgActionsPresenter, ISubmittedCustomInstancesManager submittedManager,
        ICustomInstanceConditionFactory instanceConditionFactory, IPrepareJsHelper prepareJsHelper, ICacheLogic cacheLogic) : base(
        customViewActionsPresenter, customViewController, objectController, customLayoutController, customInstanceViewController,
        customInstanceController, presaveInstanceResource, l10NProvider, customPermissionController,
        appearanceController, notificationController, actionController, filterController, periodicSyncWorker,
        filterCalculationService, serverTimeProvider, internetConnectionChecker, remoteSettingsController,
        searchBehaviourSettings, enterValueOperation, sendOperation, jsEnvironmentBuilder, jsUiActionsPresenter, jsBgActionsPresenter,
        submittedManager, instanceConditionFactory, prepareJsHelper, cacheLogic)
    {
        _referenceInstances = new List<int>();
    }

    /// <summary>
    /// Raised from the background task in CalculatePermissionForCreate. It carries false when the
    /// referenced object is unknown or is a system object, and otherwise the result of
    /// HasPermissionForCreate.
    /// </summary>
    public event EventHandler<BoolEventArgs> CompleteCalculatePermissionForCreateEvent;

    /// <summary>
    /// Raised by RequestRtlItemsNow with the wrapped candidates, but only when the request is not
    /// in view mode.
    /// </summary>
    public event EventHandler<RtlItemsEventArgs> CompleteCalculateRtlItemsEvent;

    /// <summary>
    /// Synchronous variant that returns the candidates directly instead of raising an event. The
    /// stored request has no referenced ids (-1, -1), no selected ids and view mode off, and the
    /// grid sections are cleared first.
    /// </summary>
    public IList<CustomReferenceInstance> RequestRtlInstances(int coId, int ciId, int parentCoId, int parentCiId, int fieldId, int formId,
        bool constructDisplayFormat, string query, int offset, IList<CustomObjectFormItem> formItems)
    {
        // If the field is missing or is not an ICustomFieldReferenceToList, the referenced ids
        // become -1 and the display format and qualifier become empty.
        var field = GetFieldSafe(coId, fieldId) as ICustomFieldReferenceToList;
        var refCoId = field is not null ? field.ReferenceCoId : -1;
        var refViewId = field is not null ? field.ReferenceViewId : -1;
        var displayFormat = field is not null ? field.DisplayFormat ?? string.Empty : string.Empty;
        var qualifier = field is not null ? field.Qualifier ?? string.Empty : string.Empty;
        // From here on, the presenter's own object and view are the referenced ones, and the
        // caller's object and instance become the parent. GetView and GetLayout in MakeRtlItems
        // rely on this order.
        _coId = refCoId;
        _viewId = refViewId;
        _parentCoId = coId;
        _parentCiId = ciId;
        // Stored before MakeRtlItems, because MakeRtlItems and SimplifyQualifier read FormItems
        // and the parent context from the holder. A null form list becomes empty so that later
        // Count checks work.
        _requestParamsHolder = new RequestParamsHolder(coId, ciId, parentCoId, parentCiId, fieldId, formId, -1, -1, constructDisplayFormat, query,
            offset, new List<int>(), false, formItems ?? new List<CustomObjectFormItem>(), qualifier);
        ViewSections.Clear();
        return MakeRtlItems(coId, ciId, parentCoId, parentCiId, fieldId, field, formId, refCoId, qualifier, displayFormat, constructDisplayFormat,
            query, offset);
    }

    /// <summary>
    /// Debounces typed searches on the first page. If _charsCount were 3, a query of "ab" at offset
    /// 0 stops the timer, clears _query and requests nothing. A query of "abc" re-arms the timer,
    /// and the request runs when it elapses. An empty query, or any paging request (offset &gt; 0),
    /// runs immediately.
    /// </summary>
    public void RequestRtlItems(FormParams parentForm, RelatedItemParams relatedData, bool constructDisplayFormat, string query, int offset,
        List<int> selectedIds, bool isView)
    {
        // Saved before the timer check, so a later timer replay uses these newest parameters.
        _requestParamsHolder = new RequestParamsHolder(parentForm.CoId, parentForm.CiId, parentForm.ParentCoId, parentForm.ParentCiId,
            relatedData.FieldId, parentForm.FormId, relatedData.CoId, relatedData.ViewId, constructDisplayFormat, query, offset, selectedIds, isView,
            parentForm.FormItems ?? new List<CustomObjectFormItem>(), relatedData.Qualifier);
        if (query.Length > 0 && offset == 0)
        {
            // Stopping before Start restarts the countdown, so only the last keystroke within the
            // interval triggers a request.
            _quickSearchTimer.Stop();
            if (query.Length < _charsCount)
            {
                // Clearing _query also disables the text filter in CreateGridRow and the "no
                // search results" message in RequestRtlItemsNow.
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
            ResetQuickSearchSettings();
            RequestRtlItemsNow();
        }
    }

    /// <summary>
    /// Creates a local instance of the referenced object under the parent set by the last request,
    /// then opens its form. A non-reference field yields -1 ids.
    /// </summary>
    public void CreateRtlItem(int coId, int fieldId)
    {
        var field = GetFieldSafe(coId, fieldId);
        var refCoId = (field as ICustomFieldReferenceToList)?.ReferenceCoId ?? -1;
        var refViewId = (field as ICustomFieldReferenceToList)?.ReferenceViewId ?? -1;
        var instance = _instanceController.CreateLocalInstance(refCoId, refViewId, _parentCoId, _parentCiId);
        OpenForm(refCoId, instance.CiId, refViewId, instance);
    }

    /// <summary>
    /// Runs on a background task and reports through CompleteCalculatePermissionForCreateEvent. It
    /// replaces the shared _js and _permissions that HasPermissionForCreate and BuildAndUpdateTitle
    /// use.
    /// </summary>
    public void CalculatePermissionForCreate(int coId, int fieldId)
    {
        Task.Factory.StartNew(() =>
        {
            var field = GetFieldSafe(coId, fieldId);
            var refCoId = (field as ICustomFieldReferenceToList)?.ReferenceCoId ?? -1;
            var refViewId = (field as ICustomFieldReferenceToList)?.ReferenceViewId ?? -1;
            var customObject = _objectController.GetCustomObjectBy(refCoId);
            if (customObject == null || customObject.System)
            {
                RaiseCompleteCalculatePermissionForCreateEvent(new BoolEventArgs(false));
                return;
            }

            // The JS environment is built for the referenced object and its view with UI type
            // "view", so permission rules are evaluated in that context.
            var configuration = _jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(refCoId).SetCreatedViewId(refViewId)
                .SetUiType("view");
            _js = _jsEnvironmentBuilder.Build(configuration);
            _permissions = GetPermissionsBy(refCoId);
            RaiseCompleteCalculatePermissionForCreateEvent(new BoolEventArgs(HasPermissionForCreate()));
        });
    }

    /// <summary>
    /// Compares the field's referenced object id with refCoId. A missing or non-reference field
    /// gives -1, so it matches only when refCoId is -1.
    /// </summary>
    public bool IsRtlCoId(int coId, int fieldId, int refCoId)
    {
        return ((GetFieldSafe(coId, fieldId) as ICustomFieldReferenceToList)?.ReferenceCoId ?? -1) == refCoId;
    }

    /// <summary>
    /// Builds two sections, not synchronized then synchronized, from _referenceInstances. Each row
    /// is sorted into a section by status, and sections left empty are dropped. A row that fails is
    /// logged and skipped, so the other rows are still shown.
    /// </summary>
    protected override bool FillLayoutWithData(IList<GridViewField> layoutTemplate, SortCondition sortCondition, bool canOpenForm,
        CustomAppearance appearance, bool showHotButtons, CustomFilter customFilter, int buildGeneration)
    {
        var sortField = GetSortField(sortCondition);
        var sectionItems = new List<GridViewSection>
        {
            NewSection(_notSynchronizedSectionName),
            NewSection(_synchronizedSectionName)
        };

        // Fetches ids missing from local storage first, so GetSpecifiedInstances can return them
        // on the next line.
        SyncReferenceInstances();
        var fullInstances = _instanceController.GetSpecifiedInstances(_referenceInstances, _coId);
        var hotButtonActions = GetAllHotButtonActions();
        foreach (var instanceId in _referenceInstances.ToList())
            try
            {
                var newRow = CreateGridRow(instanceId, layoutTemplate, sortField, canOpenForm, appearance, fullInstances);
                if (newRow is null)
                    continue;

                if (showHotButtons)
                    newRow.Actions = GetHotButtons(hotButtonActions, newRow);

                // The returned index selects one of the two sections created above.
                var index = GetRowSectionIndex(newRow.Status);
                sectionItems[index].Items.Add(newRow);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message + " " + e.StackTrace, e);
            }

        var sections = SortRecords(sectionItems, sortCondition).Where(x => x.Items.Count > 0).ToList();
        // If the sections are not committed for this buildGeneration, the method returns false
        // before resetting _restoreRowsTarget or raising the sync error.
        if (!TryCommitViewSections(sections, buildGeneration))
            return false;

        _restoreRowsTarget = 0;
        // Ids were requested but none produced a row, meaning none could be loaded or matched, so
        // this is reported as a sync failure.
        if (_referenceInstances.Count > 0 && sections.Count == 0)
            throw new Exception(_l10NProvider.GetStringFor("cant_sync_instances_error", "Can't sync instances, error"));

        // Printing gets the full section list, empty sections included, and runs on a background
        // task.
        Task.Factory.StartNew(() => { PrintGridViewSection(sectionItems, _viewId); });
        return true;
    }

    /// <summary>
    /// Returns null when the instance is not among the loaded ones or does not match _query. With
    /// _query "ab", a row whose field items show "Xab" and "Y" matches through the first one. Only
    /// items of type "field" are checked.
    /// </summary>
    private GridViewRow CreateGridRow(int ciId, IList<GridViewField> layoutTemplate, ICustomField sortField, bool canOpenForm,
        CustomAppearance appearance, IList<CustomInstance> fullInstances)
    {
        var instanceFull = fullInstances.FirstOrDefault(x => x.CiId == ciId);
        if (instanceFull == null)
            return null;

        // Each row works on its own deep copy of the layout template, so filling values does not
        // change the shared template.
        var deepCopyRowItems = (List<GridViewField>)DeepCopy(layoutTemplate);
        var isSuit = string.IsNullOrEmpty(_query);
        deepCopyRowItems?.ToList().ForEach(item =>
        {
            if (item.Type.Equals("field"))
            {
                item = GetFieldValues(instanceFull, item);
                if (!isSuit && !string.IsNullOrEmpty(_query) && item.VisibleValue.ContainsSafe(_query))
                    isSuit = true;
            }
        });
        if (!isSuit)
            return null;

        var rowBgColor = ApplyAppearance(appearance, instanceFull, deepCopyRowItems);
        var rowItem = new GridViewRow
        {
            Fields = deepCopyRowItems,
            RowBgColor = rowBgColor,
            InstanceId = instanceFull.Id,
            ObjectId = _coId,
            ViewId = _viewId,
            ParentCoId = _parentCoId,
            ParentCiId = _parentCiId,
            SortField = sortField != null ? GetVisibleFieldValue(instanceFull, new GridViewField(sortField)) : null,
            Status = GetRowStatus(instanceFull.Status),
            CanOpenForm = canOpenForm,
            IsError = instanceFull.Status.Equals(CustomInstanceStatuses.Error),
            IsNoSync = instanceFull.LastSyncTime == 0 || instanceFull.Status.Equals(CustomInstanceStatuses.Sync) ||
                       instanceFull.Status.Equals(CustomInstanceStatuses.Processing)
        };
        return rowItem;
    }

    protected override void OnQuickSearchTimerElapsed(object sender, ElapsedEventArgs args)
    {
        // Replays the request stored by the last RequestRtlItems call, using the query that armed
        // the timer.
        RequestRtlItemsNow();
    }

    /// <summary>
    /// The title is the localized view name, with the object's plural name in brackets. Editability
    /// comes from the view, and for a CoEngine above 1 it comes from evaluating CellEditCondition,
    /// defaulting to true when _js is not built. On any error the title falls back to "Unknown" and
    /// not editable.
    /// </summary>
    protected override void BuildAndUpdateTitle()
    {
        try
        {
            var customObject = GetCustomObject();
            var view = GetView();
            var coName = _l10NProvider.GetStringFor(customObject?.Id ?? _coId, "object.plural", customObject?.Plural) ??
                         _l10NProvider.GetStringFor("unknown", "Unknown");
            var ciName = _l10NProvider.GetStringFor(customObject?.Id ?? _coId, $"views.{view?.Id}.name", view?.Name);
            var isEditable = view?.IsEditable ?? true;
            if (GetCoEngine() > 1) isEditable = _js?.CalculateFunction(view?.CellEditCondition ?? string.Empty) ?? true;
            UpdateTitle(ciName, "[" + coName + "]", isEditable);
        }
        catch (Exception e)
        {
            Logger.Error(e.Message + " " + e.StackTrace, e);
            UpdateTitle(_l10NProvider.GetStringFor("unknown", "Unknown"), string.Empty, false);
        }
    }

    /// <summary>
    /// Online, only CreateInstance is needed. Offline, DeleteCreateOfflineInstance and
    /// CreateInstance must both pass.
    /// </summary>
    private bool HasPermissionForCreate()
    {
        if (!IsOffline)
            return HasPermissionByName(PermissionNames.CreateInstance.GetDescription());

        return HasPermissionByName(PermissionNames.DeleteCreateOfflineInstance.GetDescription()) &&
               HasPermissionByName(PermissionNames.CreateInstance.GetDescription());
    }

    /// <summary>
    /// A permission with no entry is allowed. An entry with an empty rule is denied. Otherwise its
    /// rule is evaluated in _js, so CalculatePermissionForCreate must have built _js and
    /// _permissions first.
    /// </summary>
    private bool HasPermissionByName(string name)
    {
        var permission = _permissions.FirstOrDefault(x => x.Action == name);
        return permission is null || (!string.IsNullOrEmpty(permission.Rule) && _js.CalculateFunction(permission.Rule));
    }

    private void RaiseCompleteCalculatePermissionForCreateEvent(BoolEventArgs args)
    {
        CompleteCalculatePermissionForCreateEvent?.Invoke(this, args);
    }

    private void RequestRtlItemsNow()
    {
        // Replays every stored parameter, so the timer path and the immediate path go through the
        // same code.
        RequestRtlItemsNow(_requestParamsHolder.CoId, _requestParamsHolder.CiId, _requestParamsHolder.ParentCoId, _requestParamsHolder.ParentCiId,
            _requestParamsHolder.FieldId, _requestParamsHolder.FormId, _requestParamsHolder.RefCoId, _requestParamsHolder.RefViewId,
            _requestParamsHolder.ConstructDisplayFormat, _requestParamsHolder.Query, _requestParamsHolder.Offset, _requestParamsHolder.SelectedIds,
            _requestParamsHolder.IsView);
    }

    /// <summary>
    /// Resolves the referenced ids, loads candidates through MakeRtlItems and records their ids. In
    /// view mode it builds the grid instead. Otherwise it raises CompleteCalculateRtlItemsEvent
    /// with selected instances first, then the new ones. Each candidate is flagged by whether it
    /// matches the query.
    /// </summary>
    private void RequestRtlItemsNow(int coId, int ciId, int parentCoId, int parentCiId, int fieldId, int formId, int refCoId, int refViewId,
        bool constructDisplayFormat, string query, int offset, IList<int> selectedIds, bool isView)
    {
        var field = GetFieldSafe(coId, fieldId) as ICustomFieldReferenceToList;
        // An explicit id above zero wins. For example, relatedData.CoId 0 falls back to the
        // field's ReferenceCoId, or -1 without a reference field.
        refCoId = refCoId > 0 ? refCoId : field is not null ? field.ReferenceCoId : -1;
        refViewId = refViewId > 0 ? refViewId : field is not null ? field.ReferenceViewId : -1;
        var displayFormat = field is not null ? field.DisplayFormat ?? string.Empty : string.Empty;
        var qualifier = field is not null ? field.Qualifier ?? string.Empty : string.Empty;
        _coId = refCoId;
        _viewId = refViewId;
        _parentCoId = coId;
        _parentCiId = ciId;
        // Puts the base presenter's actions into Rtl mode for this list.
        _actionViewMode = new CustomActionViewMode { Rtl = true };
        var newReferenceInstances = MakeRtlItems(coId, ciId, parentCoId, parentCiId, fieldId, field, formId, refCoId, qualifier, displayFormat,
            constructDisplayFormat, query, offset);
        _referenceInstances = newReferenceInstances.Select(x => x.Id).ToList();
        if (offset == 0)
        {
            // Only on the first page are the selected ids merged in and missing instances synced,
            // so the chosen values stay present even when the server page omits them.
            _referenceInstances.AddUniqueRange(selectedIds);
            SyncReferenceInstances();
        }

        if (isView)
        {
            RequestToBuildViewDataWithModes(refCoId, refViewId, string.Empty, null);
            return;
        }

        var instanceWrappers = new List<ReferenceInstanceWrapper>();
        // Selected instances are judged only by their dynamic params, not by their name.
        foreach (var instance in _instanceController.GetSpecifiedInstances(selectedIds, refCoId))
        {
            var isSuit = string.IsNullOrEmpty(query) || instance.DynamicParams.Any(x => IsDynParamSuit(query, x));
            instanceWrappers.Add(new ReferenceInstanceWrapper(GenerateReferenceInstance(instance, refCoId, displayFormat), isSuit));
        }

        foreach (var newInstance in newReferenceInstances)
        {
            // Skipped here because selected ids were already added above, which avoids duplicate
            // entries.
            if (selectedIds.Contains(newInstance.Id))
                continue;

            var isSuit = string.IsNullOrEmpty(query) || newInstance.Name.ContainsSafe(query) ||
                         newInstance.DynamicParams.Any(x => IsDynParamSuit(query, x));
            instanceWrappers.Add(new ReferenceInstanceWrapper(newInstance, isSuit));
        }

        // The empty-result message checks the debounced _query field, not the query parameter, so
        // it appears only for timer-driven searches.
        if (instanceWrappers.Count == 0 && offset == 0 && !string.IsNullOrEmpty(_query))
            ShowEmptyTableMessage(_l10NProvider.GetStringFor("no_search_results", "No search results"));
        RaiseCompleteCalculateRtlItemsEvent(instanceWrappers);
    }

    /// <summary>
    /// A query matches when it appears in the name of any default value, in the name of the single
    /// default value, or in the param's value. Each null check binds to its own test, because
    /// &amp;&amp; binds tighter than ||.
    /// </summary>
    private static bool IsDynParamSuit(string query, CustomDynamicParam dynamicParam)
    {
        return dynamicParam.DefaultValues is not null && dynamicParam.DefaultValues.Any(x => x.Name.ContainsSafe(query)) ||
               dynamicParam.DefaultValue is not null && dynamicParam.DefaultValue.Name.ContainsSafe(query) ||
               dynamicParam.Value.ContainsSafe(query);
    }

    /// <summary>
    /// A negative ciId goes straight to local data. Otherwise the server is asked with dynamic
    /// params taken from the form items or, if there are none, from the presave data. If the server
    /// call throws, the first page falls back to local data and later pages return empty.
    /// </summary>
    private IList<CustomReferenceInstance> MakeRtlItems(int coId, int ciId, int parentCoId, int parentCiId, int fieldId,
        ICustomFieldReferenceToList rtlField, int formId, int refCoId, string qualifier,
        string displayFormat, bool constructDisplayFormat, string query, int offset)
    {
        // GetView and GetLayout resolve through the _coId/_viewId that the caller has just set to
        // the referenced object.
        var view = GetView();
        var filter = _filterController.GetEntryBy(refCoId, view?.Filter?.Id ?? -1)?.Condition ?? string.Empty;
        var layout = GetLayout(view?.Layout?.Id ?? -1);
        if (ciId < 0)
            return MakeRtlItemsLocally(refCoId, rtlField, filter, SimplifyQualifier(qualifier), displayFormat, query, layout?.ContentSort);

        try
        {
            var searchFields = displayFormat;
            var dynamicParams = _requestParamsHolder.FormItems.Count > 0
                ? _requestParamsHolder.FormItems.Cast<IAutocompleteDynamicParam>().ToList()
                : BuildAutocompleteDynamicParams(coId, ciId, parentCoId, parentCiId);
            // With constructDisplayFormat, the search fields are rebuilt from layout list cells of
            // type 0. Aliases "name" and "code" give "{{name}} {{code}}". Cells with unknown
            // fields are skipped, and without list cells the display format is kept.
            if (constructDisplayFormat)
                if (layout?.ListCell is not null && layout.ListCell.Count > 0)
                {
                    searchFields = string.Empty;
                    layout.ListCell.ToList().ForEach(layoutCell =>
                    {
                        if (layoutCell.Type != 0)
                            return;

                        var field = GetFieldSafe(refCoId, layoutCell.Field?.Id ?? 0);
                        if (field != null) searchFields += (string.IsNullOrEmpty(searchFields) ? string.Empty : " ") + "{{" + field.Alias + "}}";
                    });
                }

            // With an empty query, both the query and the search fields are sent as null. A null
            // reply becomes an empty list.
            return _instanceController.GetRtlInstancesSync(coId, ciId, fieldId, formId, dynamicParams,
                       string.IsNullOrEmpty(query) ? null : query, string.IsNullOrEmpty(query) ? null : searchFields, offset,
                       RecordsLimit) ??
                   new List<CustomReferenceInstance>();
        }
        catch (Exception e)
        {
            Logger.Error("MakeRtlItems throw " + e.Message + " " + e.StackTrace, e);
            return offset <= 0
                ? MakeRtlItemsLocally(refCoId, rtlField, filter, SimplifyQualifier(qualifier), displayFormat, query, layout?.ContentSort)
                : new List<CustomReferenceInstance>();
        }
    }

    /// <summary>
    /// Uses the presave entry whose parent pair matches. Each of its fields becomes a form item,
    /// with the alias looked up in the field cache, or null if the field is unknown. No matching
    /// entry gives an empty list.
    /// </summary>
    private IList<IAutocompleteDynamicParam> BuildAutocompleteDynamicParams(int coId, int ciId, int parentCoId, int parentCiId)
    {
        var result = new List<IAutocompleteDynamicParam>();
        var presaveInstance = _presaveInstanceResource.Get(coId, ciId).FirstOrDefault(x => x.ParentCoId == parentCoId && x.ParentCiId == parentCiId);
        if (presaveInstance is not null)
        {
            var customFields = _fieldsCache.GetFieldsBy(coId);
            result.AddRange(presaveInstance.Fields.Select(item => new CustomObjectFormItem
            {
                FieldId = item.FieldId, FieldAlias = customFields.FirstOrDefault(x => x.Id == item.FieldId)?.Alias,
                FieldValue = item.FieldValue
            }));
        }

        return result;
    }

    private string SimplifyQualifier(string qualifier)
    {
        // Simplified with the stored request's object, instance, parent and form items, so it
        // depends on _requestParamsHolder being set.
        return _filterCalculationService.Simplify(qualifier, _requestParamsHolder.CoId, _requestParamsHolder.CiId, _requestParamsHolder.ParentCoId,
            _requestParamsHolder.ParentCiId, _requestParamsHolder.FormItems.Cast<IJsFieldData>().ToArray());
    }

    /// <summary>
    /// Filters locally stored instances of the referenced object. The local query is built from the
    /// layout sort (when sorted) plus one "@&gt;" condition for each dependent form value. Each
    /// result must then pass the qualifier and the view filter. A non-empty query must also appear
    /// in one of its dynamic param values.
    /// </summary>
    private IList<CustomReferenceInstance> MakeRtlItemsLocally(int refCoId, ICustomFieldReferenceToList rtlField, string filter, string qualifier,
        string displayFormat, string query, SortCondition sortCondition)
    {
        var customFields = _fieldsCache.GetFieldsBy(refCoId);
        var sortField = sortCondition is not null && sortCondition.Direction != LayoutSortOrder.NotSorted
            ? customFields.FirstOrDefault(x => x.Id == sortCondition.Field.Id)
            : null;
        var sortConditions = sortField is not null
            ? new List<ICondition>
            {
                _instanceConditionFactory.CreateOrderCondition(sortField.Alias, sortCondition.Direction.Equals(LayoutSortOrder.Ascending),
                    IsNumberType(sortField))
            }
            : new List<ICondition>();
        // Every DependentFrom id is matched to a form item by Id. Items with an empty value add no
        // condition.
        if (rtlField.DependentFrom?.Count > 0)
            if (_requestParamsHolder.FormItems?.Count > 0)
                using (var enumerator = rtlField.DependentFrom.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var id = enumerator.Current;
                        var item = _requestParamsHolder.FormItems?.FirstOrDefault(x => x.Id == id);
                        if (!string.IsNullOrEmpty(item?.Value)) sortConditions.Add(_instanceConditionFactory.CreateOperandCondition(item.FieldAlias, "@>", item.Value));
                    }
                }

        var filteredInstances = _instanceController.GetModel().GetLocalInstancesBy(refCoId, sortConditions);
        customFields = customFields ?? new List<ICustomField>();
        // The "no local data" message appears only when the local query returns nothing. If
        // instances exist but all are filtered out, an empty list is returned silently.
        if (filteredInstances is not null && filteredInstances.Count > 0)
        {
            var result = new List<CustomReferenceInstance>();
            foreach (var instanceId in filteredInstances)
            {
                // _coId already equals refCoId here, because both callers assign it before
                // MakeRtlItems.
                var instance = _instanceController.GetInstanceBy(_coId, instanceId);
                if (!IsSuit(qualifier, instance, customFields) || !IsSuit(filter, instance, customFields))
                    continue;

                // The instance is added once, at its first dynamic param that passes the query
                // check. An instance without dynamic params is never added.
                foreach (var dynamicParam in instance.DynamicParams) {
                    if (!string.IsNullOrEmpty(query) && (string.IsNullOrEmpty(dynamicParam.Value) || !dynamicParam.Value.ContainsSafe(query)))
                        continue;

                    result.Add(GenerateReferenceInstance(instance, refCoId, displayFormat));
                    break;
                }
            }

            return result;
        }

        ShowErrorMessage(_l10NProvider.GetStringFor("no_locally_stored_data",
            "There is no locally stored data. Please switch to online mode"));
        return new List<CustomReferenceInstance>();
    }

    /// <summary>
    /// An empty condition accepts everything. A condition that throws is logged and rejects the
    /// instance rather than stopping the whole list.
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

    private CustomReferenceInstance GenerateReferenceInstance(CustomInstance instance, int refCoId, string displayFormat)
    {
        // When the display format gives an empty label, the label becomes "unknown" followed by
        // the instance id.
        var refVisualValue = RefVisualValueInDisplayFormat(instance, $"unknown {instance.Id}", refCoId, displayFormat);
        return new CustomReferenceInstance(instance.Id, instance.DynamicParams, refVisualValue);
    }

    private string RefVisualValueInDisplayFormat(CustomInstance instance, string visualValue, int refCoId, string displayFormat)
    {
        var newVisualValue = CustomFieldsHelper.RefVisualValueInDisplayFormat(_fieldsCache.GetFieldsBy(refCoId), instance, displayFormat,
            _l10NProvider);
        return newVisualValue.Length > 0 ? newVisualValue : visualValue;
    }

    /// <summary>
    /// Skipped offline. Ids whose instances are not stored locally are synced in one call limited
    /// by RecordsLimit. Any status other than Empty is only logged at debug level, and the caller
    /// continues.
    /// </summary>
    private void SyncReferenceInstances()
    {
        if (IsOffline) return;
        var idsForSync = new List<int>();
        var fullInstances = _instanceController.GetModel().GetSpecifiedLocalInstances(_referenceInstances, _coId);
        _referenceInstances.ToList().ForEach(ciId =>
        {
            if (fullInstances.FirstOrDefault(x => x.CiId == ciId) is null) idsForSync.Add(ciId);
        });
        if (idsForSync.Count == 0)
            return;

        var result = _instanceController.SyncInstancesForSync(idsForSync, _coId, RecordsLimit);
        if (!result.Status.Equals(ResourceAccess.Empty))
            Logger.Debug("Can't sync instances, error = " + result.ErrorMessage);
    }

    private CustomObject GetCustomObject()
    {
        // When the object is missing, object definitions are synced once and looked up again. If
        // it is still missing, an exception with the localized message and the id is thrown, which
        // BuildAndUpdateTitle catches.
        var customObject = _objectController.GetCustomObjectBy(_coId);
        if (customObject == null)
        {
            _objectController.SyncCustomObjectsSync();
            customObject = _objectController.GetCustomObjectBy(_coId);
            if (customObject == null)
                throw new Exception(_l10NProvider.GetStringFor("cant_find_co_by_id", "Can't find CustomObject with specif id =") + $" {_coId}");
        }

        return customObject;
    }

    private void RaiseCompleteCalculateRtlItemsEvent(IList<ReferenceInstanceWrapper> refInstancesWrappers)
    {
        CompleteCalculateRtlItemsEvent?.Invoke(this, new RtlItemsEventArgs(refInstancesWrappers));
    }
}
