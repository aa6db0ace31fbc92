/*
 * Sends local record edits to the server and brings server changes back into the local record
 * lists (instance views), one model (coId) at a time. SyncInstances asks the server which models
 * changed and syncs the geo_json_object_types model first. It then syncs each other model that
 * passes the exclude list, its access script and its Access permission, fetching newer records and
 * adding or removing their ids in each visible client view. SyncEditedInstancesBy sends one
 * model's attachments, comments, GeoJson shapes, updated, inserted, not-synced and deleting
 * records, then refreshes its views and sends field audits. Steps fold their outcome into a
 * ResourceOperationResult where OK or NotModified mean success and a later failure replaces an
 * earlier one, and the outer loops stop early once IsNeedSkip turns true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceReferenceViews.Resources;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.EventsArgs;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;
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
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Components.Workers.PeriodicSync;

namespace Zenralix.Implementations.Components.Workers.PeriodicSync.Standard;

/// <summary>
/// Keeps no record data of its own; apart from event handlers, its only mutable state is the
/// background flag. The per-model update time, count and status that decide what gets fetched live
/// in the instance controller.
/// </summary>
public class PeriodicSyncWorkerStandard : IPeriodicSyncWorker
{
    /// <summary>
    /// Id put into results that describe no single server entity; it also stands in for a missing
    /// model id when reference fields are looked up.
    /// </summary>
    private const int FakeId = -1;
    /// <summary>
    /// Group title used when a record's grouping value is missing, empty or unparsable, and when an
    /// ungrouped view has no groups.
    /// </summary>
    private const string NoGroup = "No group";
    /// <summary>
    /// Both date masks are applied with the invariant culture: the short one for date-only fields,
    /// the long one adds 24-hour hours and minutes.
    /// </summary>
    private const string ShortDateMask = "yyyy-MM-dd";
    private const string FullDateMaskForVisualValue = "yyyy-MM-dd HH:mm";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<PeriodicSyncWorkerStandard>();

    private readonly ICustomObjectController _objectController;
    private readonly ICustomFieldController _fieldController;
    private readonly ICustomInstanceController _instanceController;
    private readonly ICustomViewController _viewController;
    private readonly ICustomLayoutController _layoutController;
    private readonly ICustomInstanceViewController _instanceViewController;
    private readonly ICustomFilterController _filterController;
    private readonly ICustomFieldAuditController _fieldAuditController;
    private readonly ICustomPermissionController _customPermissionController;
    private readonly IPresaveInstanceResource _presaveInstanceResource;
    private readonly ICustomInstanceReferenceViewResource _instanceRefViewResource;
    private readonly IRemoteSettingsController _remoteSettings;
    private readonly IGeoJsonController _geoJsonController;
    private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
    private readonly IFilterCalculationService _filterCalculationService;
    private readonly IInternetConnectionChecker _internetConnectionChecker;
    private readonly IUserProfileController _userProfileController;

    /// <summary>
    /// Set only by SwitchMode; while it is true every IsNeedSkip check reports skip.
    /// </summary>
    private bool _isBackground;
    private bool IsOffline => _internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.InternetOff;
    private bool IsUserLoggedOut => !_userProfileController.IsUserLogged();
    /// <summary>
    /// Re-evaluated on each read, so a loop that checks it between items notices a lost connection,
    /// a logout or a switch to background in the middle of a run.
    /// </summary>
    private bool IsNeedSkip => _isBackground || IsOffline || IsUserLoggedOut;

    /// <summary>
    /// Shared starting result: most methods begin with NotModified and replace it only on failure,
    /// so a run where nothing fails reports NotModified rather than OK. The same object is handed
    /// out from many places, including a background task.
    /// </summary>
    private readonly ResourceOperationResult NotModifiedOperationResult = new ResourceOperationResult(FakeId, ResourceAccess.NotModified, "");

    public PeriodicSyncWorkerStandard(
        ICustomObjectController objectController,
        ICustomFieldController fieldController,
        ICustomInstanceController instanceController,
        ICustomViewController viewController,
        ICustomLayoutController layoutController,
        ICustomInstanceViewController instanceViewController,
        ICustomFilterController filterController,
        ICustomFieldAuditController fieldAuditController,
        ICustomPermissionController permissionController,
        IPresaveInstanceResource presaveInstanceResource,
        ICustomInstanceReferenceViewResource instanceRefViewResource,
        IRemoteSettingsController remoteSettings,
        IGeoJsonController geoJsonController,
        IJsEnvironmentBuilder jsEnvironmentBuilder,
        IFilterCalculationService filterCalculationService,
        IInternetConnectionChecker internetConnectionChecker,
        IUserProfileController userProfileController)
    {
        _objectController = objectController;
        _fieldController = fieldController;
        _instanceController = instanceController;
        _viewController = viewController;
        _layoutController = layoutController;
        _instanceViewController = instanceViewController;
        _filterController = filterController;
        _fieldAuditController = fieldAuditController;
        _customPermissionController = permissionController;
        _instanceRefViewResource = instanceRefViewResource;
        _presaveInstanceResource = presaveInstanceResource;
        _remoteSettings = remoteSettings;
        _geoJsonController = geoJsonController;
        _jsEnvironmentBuilder = jsEnvironmentBuilder;
        _filterCalculationService = filterCalculationService;
        _internetConnectionChecker = internetConnectionChecker;
        _userProfileController = userProfileController;
    }

    /// <summary>
    /// Raised for each inserted or updated record just before it is submitted, and
    /// SendCompleteEvent right after, whatever the submit returned; both carry the model id and the
    /// local record id.
    /// </summary>
    public event EventHandler<CustomItemsIdsArgs> SendingEditedOnGridEvent;
    public event EventHandler<CustomItemsIdsArgs> SendCompleteEvent;

    /// <summary>
    /// Returns NotModified when every model synced, otherwise the last failed result; a failure of
    /// the initial update-list request is returned at once.
    /// </summary>
    public ResourceOperationResult SyncInstances(Action<string> beforeSyncIteration)
    {
        var result = NotModifiedOperationResult;
        // Server list of models with their latest change time and record count; exceptions are
        // turned into BadRequest by GetInstancesUpdates.
        ResourceOperationResult<IList<CustomInstancesUpdate>> instancesUpdates = GetInstancesUpdates();
        if (!IsOperationComplete(instancesUpdates)) return instancesUpdates;

        //Start sync from geo_json_object_types
        var geoJsonObjectCustom = _objectController.GetCustomObjectBy("geo_json_object_types");
        // This model is synced ahead of the rest and without the CanSyncInstances checks. The loop
        // below does not leave it out, so if it passes CanSyncInstances it is visited again, where
        // NeedUpdate decides whether anything is fetched.
        if (geoJsonObjectCustom != null)
        {
            var needUpdate = instancesUpdates.Result.FirstOrDefault(x => x.CoId == geoJsonObjectCustom.Id);
            if (needUpdate != null)
            {
                // Lets the caller report progress with the model name before that model's sync
                // starts.
                beforeSyncIteration?.Invoke(geoJsonObjectCustom.Name);
                ResourceOperationResult updateResult = SyncInstancesFor(needUpdate);
                if (!IsOperationComplete(updateResult))
                {
                    result = updateResult;
                    // A failure alone does not stop the run and later models are still tried; the
                    // method returns only when the device went offline, into background or logged
                    // out.
                    if (IsNeedSkip)
                    {
                        return result;
                    }
                }
            };
        }
        //End sync from geo_json_object_types

        foreach (var customInstancesUpdate in instancesUpdates.Result.Where(x => CanSyncInstances(x.CoId)).ToList())
        {
            // The name lookup may give null, which is passed on as is. The update list was
            // filtered and copied with ToList first, so the filter, which builds a script
            // environment per model, runs once before the loop.
            beforeSyncIteration?.Invoke(_objectController.GetCustomObjectBy(customInstancesUpdate.CoId)?.Name);
            ResourceOperationResult updateResult = SyncInstancesFor(customInstancesUpdate);
            if (!IsOperationComplete(updateResult))
            {
                result = updateResult;
                if (IsNeedSkip)
                {
                    return result;
                }
            }
        }
        return result;
    }

    // ReSharper disable once CyclomaticComplexity
    /// <param name="coId">Id модели</param>
    /// <param name="openedViewId">Id представления, которое открыто сейчас, его мы обновим первым.
    /// Передаем -1, в случае, если модель не открыта</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public ResourceOperationResult SyncEditedInstancesBy(int coId, int openedViewId = -1)
    {
        // Synchronized locks on this instance, so two calls, for example one from
        // SyncLocallyEditedInstances and a direct one, do not interleave. Each failing step below
        // overwrites commonResult, so the last failing step decides the returned status.
        var commonResult = NotModifiedOperationResult;
        if (IsNeedSkip)
        {
            return commonResult;
        }

        // Attachments and comments go first and are sent even when the model has no pending
        // records.
        SyncingAttachmentsIfNeed(coId, ref commonResult);
        SyncingCommentsIfNeed(coId, ref commonResult);

        // Inserted is a flag on pending records, separate from Status; the steps below each pick
        // records by Status from this one list.
        var inserted = _instanceController.GetNotSyncInstances(coId)
            .Where(x => x.Inserted)
            .ToList();

        if (inserted.Count > 0)
        {
            // GeoJson shapes are created first, and their new ids are written into the records'
            // GeoJson fields before any record send runs.
            SyncGeoJsonsIfNeed(coId, inserted, ref commonResult);

            // Updates run before creates; an update whose Record or RecordList field points at a
            // record still marked Inserted creates that record itself first. Deletes follow, then
            // the local views are refreshed.
            UpdatingInstancesIfNeed(inserted, ref commonResult);
            CreatingInstancesIfNeed(inserted, ref commonResult);
            SyncingInstancesIfNeed(coId, inserted, ref commonResult);
            DeletingInstancesIfNeed(inserted, ref commonResult);
            FilteredNewInstancesAndUpdateInstanceViews(coId, openedViewId, inserted, ref commonResult);
        }

        // Audits come last: create and update audits are sent only for records already in Synced
        // status, so running them after the record sends can let records sent in this call
        // qualify.
        SyncingAuditsIfNeed(coId, ref commonResult);

        return commonResult;
    }

    /// <summary>
    /// Метод синхронизирует локальные записи, которые не были обработаны во время когда на устройстве отсутствовала связь с сервером.
    /// </summary>
    public ResourceOperationResult SyncLocallyEditedInstances()
    {
        Logger.Trace("Start sync local and offline-edited instances");
        // Unlike SyncEditedInstancesBy this starts from OK and keeps it while every model returns
        // OK or NotModified, so callers see OK on full success and the last failing model's result
        // otherwise.
        ResourceOperationResult commonResult = new ResourceOperationResult(FakeId, ResourceAccess.OK, "");
        foreach (var co in _objectController.GetCustomObjects())
        {
            // Each call takes the instance lock itself; a failure moves on to the next model
            // unless IsNeedSkip turned true.
            ResourceOperationResult result = SyncEditedInstancesBy(co.Id);
            if (!IsOperationComplete(result))
            {
                commonResult = result;
                if (IsNeedSkip)
                {
                    return commonResult;
                }
            }
        }
        Logger.Trace($"Finish sync local and offline-edited instances with result '{commonResult.Status.GetDescription()}'");
        return commonResult;
    }

    /// <summary>
    /// Fetches the server update list and only marks models for a later download; no records are
    /// fetched here and a failed request returns silently.
    /// </summary>
    public void SyncOnlyUpdates()
    {
        ResourceOperationResult<IList<CustomInstancesUpdate>> instancesUpdates = GetInstancesUpdates();
        if (!IsOperationComplete(instancesUpdates)) return;

        foreach (CustomInstancesUpdate customInstanceUpdate in instancesUpdates.Result)
        {
            CustomInstancesUpdate model = _instanceController.GetModel().GetInstancesUpdate(customInstanceUpdate.CoId);
            // Marks a model when nothing is stored for it, the record count differs or the server
            // time is newer. Example: stored time 500 and count 10 against server time 500 and
            // count 11 gives ForceUpdate; server time 400 and count 10 leaves it alone. The server
            // time and count are stored along with the mark.
            if (model == null || customInstanceUpdate.Count != model.Count || customInstanceUpdate.Time > model.Time)
            {
                _instanceController.SetInstancesUpdate(customInstanceUpdate.CoId, customInstanceUpdate.Time, customInstanceUpdate.Count,
                    CustomInstancesUpdateStatuses.ForceUpdate);
            }
        }
    }

    /// <summary>
    /// Background mode makes IsNeedSkip true, so running loops stop at their next check and new
    /// SyncEditedInstancesBy calls return at once.
    /// </summary>
    public void SwitchMode(bool isBackground) => _isBackground = isBackground;

    /// <summary>
    /// Turns any exception from the controller into a BadRequest result carrying the message, so
    /// callers only test the status.
    /// </summary>
    private ResourceOperationResult<IList<CustomInstancesUpdate>> GetInstancesUpdates()
    {
        try
        {
            return _instanceController.GetInstancesUpdates();
        }
        catch (Exception e)
        {
            Logger.Error("GetInstancesUpdates throw " + e.Message + " " + e.StackTrace, e);
            return new ResourceOperationResult<IList<CustomInstancesUpdate>>(FakeId, ResourceAccess.BadRequest, e.Message);
        }
    }

    // ReSharper disable once CyclomaticComplexity
    private ResourceOperationResult SyncInstancesFor(CustomInstancesUpdate update)
    {
        // Skips with BadRequest rather than NotModified, so callers count it as a failure and,
        // with IsNeedSkip still true, leave their loop.
        if (IsNeedSkip) return new ResourceOperationResult(FakeId, ResourceAccess.BadRequest, "");
        var resultForReturn = new ResourceOperationResult(FakeId, ResourceAccess.OK, "");
        // When records can't be saved for the model or the server has nothing new, only the
        // referenced views are refreshed and OK is returned.
        if (!CanSaveRecordsFor(update.CoId) || !NeedUpdate(update)) {
            SyncInstancesFromReferencesInstanceViews(update.CoId);
            return resultForReturn;
        }
        Logger.Trace($"Start sync for update with coId = {update.CoId}");
        var coId = update.CoId;
        // The script environment is built on a pool thread while the server request below runs; it
        // is awaited before the views are filtered and disposed in the finally block.
        var jsCoTask = Task.Run(() => _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(coId)));

        // -1 is passed as the since-time when no update entry was stored for this model yet.
        long lastUpdateTime = _instanceController.GetModel().GetInstancesUpdate(update.CoId)?.Time ?? -1L;

        ResourceOperationResult<IList<CustomInstance>> updateInstancesResult = _instanceController.GetUpdateInstancesByDateV2(update.CoId,
            lastUpdateTime, RequestDirection.Future);

        // On a failed fetch the update entry is not touched, so NeedUpdate stays true and the
        // model is tried again on the next run.
        if (updateInstancesResult.Status != ResourceAccess.OK)
        {
            return new ResourceOperationResult(updateInstancesResult.Id, updateInstancesResult.Status, updateInstancesResult.ErrorMessage);
        }

        // Syncs the GeoJson shapes referenced by the fetched records before any view is touched.
        SyncGeoJsonsFields(update.CoId, updateInstancesResult.Result);

        IList<CustomView> views = _viewController.GetEntriesBy(update.CoId);
        IJsEnvironment jsCo = jsCoTask.GetAwaiter().GetResult();
        // Silences the environment's logging for the many script evaluations below.
        jsCo.SetLoggingSilent(true);

        try
        {
            // Only client views whose condition and visibility scripts both return true are
            // patched; with none, the update entry is left unmarked and the model stays due.
            IList<CustomView> visibleClientViews = FilterVisibleClientViews(views, jsCo);
            if (visibleClientViews.Count > 0)
            {
                resultForReturn = FilteredNewInstancesAndUpdateInstanceViews(update.CoId,
                    updateInstancesResult.Result,
                    visibleClientViews,
                    resultForReturn);

                if (!IsOperationComplete(resultForReturn) && IsNeedSkip) return resultForReturn;

                resultForReturn = SyncInstanceViewsFromReferences(resultForReturn, update.CoId, jsCo);

                if (!IsOperationComplete(resultForReturn) && IsNeedSkip) return resultForReturn;

                // The new time and count are stored as Actual only after every view step
                // succeeded, so NeedUpdate turns false for this model only then.
                if (IsOperationComplete(resultForReturn))
                    _instanceController.SetInstancesUpdate(update.CoId, update.Time, update.Count, CustomInstancesUpdateStatuses.Actual);
            }

            // Referenced views get their next page and stale records loaded even when no client
            // view was visible; failures of this step are only logged.
            SyncInstancesFromReferencesInstanceViews(update.CoId, jsCo);
        }
        finally
        {
            jsCo.Dispose();
        }

        return resultForReturn;
    }

    private bool CanSaveRecordsFor(int coId)
    {
        return _instanceController.CanSaveRecordsFor(coId);
    }

    /// <summary>
    /// Aliases listed in the remote setting ModelSyncExclude are left out of the SyncInstances
    /// loop.
    /// </summary>
    private bool IsModelSyncExclude(string alias)
    {
        return _remoteSettings.GetRemoteSettings().ModelSyncExclude.Contains(alias);
    }

    /// <summary>
    /// Also true when the stored status is ForceUpdate, which SyncOnlyUpdates sets. Example: stored
    /// time 900, count 4, status Actual against server time 900, count 4 gives false; server time
    /// 901 gives true.
    /// </summary>
    private bool NeedUpdate(CustomInstancesUpdate update)
    {
        var instanceUpdate = _instanceController.GetModel().GetInstancesUpdate(update.CoId);
        return instanceUpdate == null
               || instanceUpdate.Status == CustomInstancesUpdateStatuses.ForceUpdate
               || update.Count != instanceUpdate.Count
               || update.Time > instanceUpdate.Time;
    }

    /// <summary>
    /// Reads the GeoJson field values of the fetched records as numeric shape ids and asks the
    /// GeoJson controller to sync each nonzero one; a null value counts as 0 and is skipped. A
    /// model with no fields or no GeoJson field returns at once.
    /// </summary>
    private void SyncGeoJsonsFields(
        int coId,
        IList<CustomInstance> syncedInstances)
    {
        IList<ICustomField> fields = _fieldController.GetCustomFields(coId);
        if (fields == null) return;
        List<int> geoJsonFieldsIds = fields.Where(x => x.FieldType == CustomFieldType.GeoJson)
            .Select(x => x.Id)
            .ToList();
        if (geoJsonFieldsIds.Count == 0) return;

        foreach (CustomInstance currentInstance in syncedInstances)
        {
            foreach (CustomDynamicParam geoJsonParam in currentInstance.DynamicParams.Where(x => geoJsonFieldsIds.Contains(x.Id)))
            {
                var geoJsonId = geoJsonParam.Value?.ToNumeric() ?? 0;
                if (geoJsonId == 0) continue;
                _geoJsonController.SyncGeoJson(geoJsonId);
            }
        }
    }

    /// <summary>
    /// Builds and disposes a script environment for the model when the caller has none; the other
    /// overload does the filtering.
    /// </summary>
    private IList<CustomView> FilterVisibleClientViews(IList<CustomView> views, int coId)
    {
        var js = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(coId));
        js.SetLoggingSilent(true);
        try
        {
            return FilterVisibleClientViews(views, js);
        }
        finally
        {
            js.Dispose();
        }
    }

    /// <summary>
    /// A view is kept only if it is a Client view and both its ConditionScript and
    /// ScriptVisibilityRule evaluate to true; the second script is not run when the first is false,
    /// and a null list gives an empty result.
    /// </summary>
    private IList<CustomView> FilterVisibleClientViews(IList<CustomView> views, IJsEnvironment js)
    {
        var visibleClientViews = new List<CustomView>();
        foreach (CustomView customView in views ?? new List<CustomView>())
        {
            if (customView.ViewType == CustomViewType.Client
                && js.CalculateFunction(customView.ConditionScript, false, false)
                && js.CalculateFunction(customView.ScriptVisibilityRule, false, false)) //нам нужны только из них
            {
                visibleClientViews.Add(customView);
            }
        }
        return visibleClientViews;
    }

    /// <summary>
    /// Fetches the model's deleted record ids and passes them on, so each visible view loses those
    /// ids as well as gaining the fetched ones.
    /// </summary>
    private ResourceOperationResult FilteredNewInstancesAndUpdateInstanceViews(
        int coId,
        IList<CustomInstance> syncedInstances,
        IEnumerable<CustomView> visibleClientViews,
        ResourceOperationResult operationResult)
    {
        return FilteredNewInstancesAndUpdateInstanceViews(
            coId,
            syncedInstances,
            GetDeletedInstances(coId),
            visibleClientViews,
            operationResult);
    }

    /// <summary>
    /// When IsCo1 holds, the controller works out deletions from the ids held by the model's views;
    /// otherwise the server is asked for deletions since time 0, and a null result becomes an empty
    /// list.
    /// </summary>
    private IList<int> GetDeletedInstances(int coId)
    {
        if (IsCo1())
        {
            IList<int> instancesFromViews = _instanceViewController.GetInstancesFromViews(coId);
            return _instanceController.GetDeletedInstances(coId, instancesFromViews);
        }

        return _instanceController.GetDeletedInstancesByDateV2(coId, 0L, RequestDirection.Future).Result ?? new List<int>();
    }

    /// <summary>
    /// Compares the remote CoEngine setting against 2; a value below 2 selects the view-based
    /// deletion lookup.
    /// </summary>
    private bool IsCo1()
    {
        return _remoteSettings.GetRemoteSettings().CoEngine < 2f;
    }

    /// <param name="coId">Id модели, инстанс для которой мы синхронизируем</param>
    /// <param name="syncedInstances">Инстансы из синхронизации</param>
    /// <param name="deletedInstances">Удалёные инстансы для модели</param>
    /// <param name="visibleClientViews">Представления для данной модели, для которых скрипт видимости и доступа возвращает true</param>
    /// <param name="operationResult">Результат предыдущих операций</param>
    /// <returns>Combine результат для последней синхронизации инстанс-вьюшек</returns>
    private ResourceOperationResult FilteredNewInstancesAndUpdateInstanceViews(
        int coId,
        IList<CustomInstance> syncedInstances,
        IList<int> deletedInstances,
        IEnumerable<CustomView> visibleClientViews,
        ResourceOperationResult operationResult)
    {
        // Views whose local instance view is missing are collected here and downloaded whole from
        // the server at the end instead of being patched.
        List<int> brokenViewIds = new List<int>();
        foreach (CustomView clientView in visibleClientViews)
        {
            // A view without a layout is passed over entirely, neither patched nor downloaded.
            if (clientView.Layout == null)
            {
                continue;
            }
            var localInstView = _instanceViewController.GetInstanceView(coId, clientView.Id);
            if (localInstView == null)
            {
                brokenViewIds.Add(clientView.Id);
                continue;
            }

            // A filter id of 0 or a missing filter gives an empty condition; each fetched record
            // is tested with IsSuitSafe, and a record whose test throws is left out.
            var filter = GetFilter(coId, clientView.Filter?.Id ?? 0);
            var ciIds = syncedInstances.Select(x => x.CiId).Where(ciId => IsSuitSafe(coId, filter, ciId)).ToList();
            // Nothing to add and nothing to remove means the view is not touched at all.
            if (ciIds.Count == 0 && deletedInstances.Count == 0)
            {
                continue;
            }
            var layout = _layoutController.GetEntryBy(coId, clientView.Layout.Id);
            var parsedInstances = new List<Tuple<string, int, long>>();
            // Looked up once per view and only for grouped layouts; a null field makes
            // GetGroupName treat the value as Text.
            ICustomField groupField = layout?.IsGrouped == true ? _fieldController.GetModel().GetCustomFieldBy(coId, layout.GroupBy) : null;

            foreach (var ciId in ciIds)
            {
                CustomInstance instance = syncedInstances.FirstOrDefault(x => x.CiId == ciId);
                // Ungrouped layouts put each new record in the view's first existing group, or in
                // "No group" if it has none; grouped layouts compute the group from the record's
                // GroupBy field.
                var gi = localInstView.ListGroups?.FirstOrDefault()?.Name;
                if (gi == null)
                    gi = NoGroup;
                var groupName = gi;
                if (layout?.IsGrouped == true)
                {
                    CustomDynamicParam dynParam = instance?.DynamicParams?.FirstOrDefault(x => x.Id == layout.GroupBy);
                    groupName = GetGroupName(groupField, dynParam);
                }
                // Each entry is group title, record id and record time, with time 0 when the
                // record is not in the fetched list.
                parsedInstances.Add(Tuple.Create(groupName, ciId, instance?.Time ?? 0L));
            }
            _instanceViewController.AddInstances(coId, clientView.Id, parsedInstances);
            // Removal runs after the add, with the same deleted-id list for every view.
            _instanceViewController.RemoveInstances(coId, clientView.Id, deletedInstances);
        }

        if (brokenViewIds.Count == 0)
        {
            return operationResult;
        }
        Logger.Trace("Start sync missed locally instance views");
        // Only this download path can change the returned result; the patch steps above leave
        // operationResult as it came in.
        return SyncInstanceViewsWithRecords(brokenViewIds, coId, operationResult);
    }

    /// <summary>
    /// Returns the filter's Condition text, or empty for an id of 0 or below or for an unknown
    /// filter.
    /// </summary>
    private string GetFilter(int coId, int id)
    {
        if (id <= 0)
        {
            return string.Empty;
        }
        return _filterController.GetEntryBy(coId, id)?.Condition ?? string.Empty;
    }

    /// <summary>
    /// Any exception from the filter service is logged and counted as no match, so one bad filter
    /// does not abort the view loop.
    /// </summary>
    private bool IsSuitSafe(int coId, string filter, int ciId)
    {
        try
        {
            return _filterCalculationService.IsSuit(filter, coId, ciId);
        }
        catch (Exception e)
        {
            Logger.Error($@"IsSuitSafe for '{filter}' throws {e.Message} {e.StackTrace}", e);
            return false;
        }
    }

    /// <summary>
    /// Turns a field value into a group title. A null param or an empty value gives "No group", and
    /// a missing field is treated as Text. A field type not listed here groups by its raw value.
    /// </summary>
    private string GetGroupName(ICustomField field, CustomDynamicParam dynParam)
    {
        // A record without a value for the grouping field lands in "No group".
        if (dynParam == null)
        {
            return NoGroup;
        }

        CustomFieldType type = field?.FieldType ?? CustomFieldType.Text;
        switch (type)
        {
            case CustomFieldType.Text:
            case CustomFieldType.LargeText:
            case CustomFieldType.Markdown:
            case CustomFieldType.Url:
            case CustomFieldType.Code:
            case CustomFieldType.ColoredText:
                // Text-like types use the raw value; only null maps to "No group", so an empty
                // string gives an empty title.
                return dynParam.Value ?? NoGroup;
            case CustomFieldType.Logic:
                if (string.IsNullOrEmpty(dynParam.Value))
                {
                    return NoGroup;
                }
                // Case-insensitive: "True" or "TRUE" give "Yes", any other non-empty value gives
                // "No".
                return dynParam.Value.ToLower().Equals("true") ? "Yes" : "No";
            case CustomFieldType.DateTime:
                if (string.IsNullOrEmpty(dynParam.Value)) return NoGroup;
                try
                {
                    DateTime dateTime = dynParam.Value.ToDateTime();
                    // Date-only fields use ShortDateMask; every other case, including a field
                    // object that is not a DateTime field, uses the hour-minute mask. A parse
                    // failure is logged and grouped as "No group".
                    return (field as ICustomFieldDateTime)?.OnlyDate == true
                        ? dateTime.ToString(ShortDateMask, CultureInfo.InvariantCulture)
                        : dateTime.ToString(FullDateMaskForVisualValue, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    Logger.Error($"DateTime " +
                                 $"type throw {e.Message} {e.StackTrace} for '{dynParam.Value}'", e);
                    return NoGroup;
                }
            case CustomFieldType.Array:
                // Logical arrays match the value against integer option ids, other arrays against
                // string option ids, and the matching option's Name is the title. Both branches
                // give "No group" when no option matches or the field is null.
                bool isLogicType = field is ICustomFieldArray customFieldArray
                                   && customFieldArray.SubType == CustomFieldArrayType.Logical;
                string name;
                if (isLogicType)
                {
                    name = (field as ICustomFieldArray)?.Options?.FirstOrDefault(x =>
                            (x as CustomFieldArrayItemInteger)?.Id == dynParam.Value)
                        ?.Name;
                    if (name == null) name = NoGroup;
                }
                else
                {
                    name = (field as ICustomFieldArray)?.Options?.FirstOrDefault(x =>
                            (x as CustomFieldArrayItemString)?.Id == dynParam.Value)
                        ?.Name;
                    if (name == null) return NoGroup;
                }
                return name;
            // Memo, Record and RecordList group by the resolved display data in DefaultValue or
            // DefaultValues rather than by Value. Example: a RecordList holding records named A
            // and B gives "A, B"; an empty list gives "No group".
            case CustomFieldType.Memo:
                return dynParam.DefaultValue?.Text ?? NoGroup;
            case CustomFieldType.Record:
                return dynParam.DefaultValue?.Name ?? NoGroup;
            case CustomFieldType.RecordList:
                return dynParam.DefaultValues?.Count > 0
                    ? string.Join(", ", dynParam.DefaultValues.Select(x => x.Name).ToArray())
                    : NoGroup;
            // RichText and any type not listed above group by the raw value, like Text.
            case CustomFieldType.RichText:
                return dynParam.Value ?? NoGroup;
            default:
                return dynParam.Value ?? NoGroup;
        }
    }

    /// <summary>
    /// First downloads the listed views, then loads stale records for each listed id; only the
    /// record loads feed the returned result, while download failures are logged by
    /// SyncInstanceViews.
    /// </summary>
    private ResourceOperationResult SyncInstanceViewsWithRecords(
        IList<int> ids,
        int coId,
        ResourceOperationResult result)
    {
        SyncInstanceViews(ids, coId, result);
        foreach (int viewId in ids)
        {
            result = SyncInstancesFromInstanceView(viewId, result, coId);
        }
        return result;
    }

    /// <summary>
    /// Re-reads the listed views, keeps the visible client ones and downloads them from the server
    /// in packets of GetRecordsLimit records. Success returns the incoming result unchanged; a
    /// failure is returned and logged on a pool thread.
    /// </summary>
    private ResourceOperationResult SyncInstanceViews(
        IList<int> viewIds,
        int coId,
        ResourceOperationResult operationResult)
    {
        if (viewIds == null || viewIds.Count == 0)
        {
            return operationResult;
        }
        var viewsForSync = _viewController.GetEntriesBy(coId).Where(x => viewIds.Contains(x.Id)).ToList();
        List<int> visibleClientViewsIds = FilterVisibleClientViews(viewsForSync, coId).Select(x => x.Id).ToList();

        if (visibleClientViewsIds.Count == 0)
        {
            return operationResult;
        }
        ResourceOperationResult result = _instanceViewController.SyncInstanceViewsFromServerByOffsetSync(coId, visibleClientViewsIds, null,
            GetRecordsLimit());
        if (IsOperationComplete(result))
        {
            return operationResult;
        }

        operationResult = result;
        Task.Factory.StartNew(() =>
        {
            string viewIdsStr = string.Join(",", visibleClientViewsIds.ToArray());
            Logger.Error($"Sync instanceViews with coId '{coId}', viewIds '{viewIdsStr}' " +
                         $"returns error: {result.ErrorMessage}");
        });
        return operationResult;
    }

    /// <summary>
    /// Same as the overload above, but checks visibility with the caller's script environment
    /// instead of building a new one.
    /// </summary>
    private ResourceOperationResult SyncInstanceViews(
        IList<int> viewIds,
        int coId,
        ResourceOperationResult operationResult,
        IJsEnvironment js)
    {
        if (viewIds == null || viewIds.Count == 0)
        {
            return operationResult;
        }
        var viewsForSync = _viewController.GetEntriesBy(coId).Where(x => viewIds.Contains(x.Id)).ToList();
        List<int> visibleClientViewsIds = FilterVisibleClientViews(viewsForSync, js).Select(x => x.Id).ToList();

        if (visibleClientViewsIds.Count == 0)
        {
            return operationResult;
        }

        ResourceOperationResult result = _instanceViewController.SyncInstanceViewsFromServerByOffsetSync(coId, visibleClientViewsIds, null,
            GetRecordsLimit());
        if (IsOperationComplete(result))
        {
            return operationResult;
        }

        operationResult = result;
        Task.Factory.StartNew(() =>
        {
            string viewIdsStr = string.Join(",", visibleClientViewsIds.ToArray());
            Logger.Error($"Sync instanceViews with coId '{coId}', viewIds '{viewIdsStr}' " +
                         $"returns error: {result.ErrorMessage}");
        });
        return operationResult;
    }

    /// <summary>
    /// Packet size for batched server requests; 15 when the remote settings or the value are
    /// missing.
    /// </summary>
    private int GetRecordsLimit()
    {
        return _remoteSettings.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;
    }

    /// <summary>
    /// Success test used for server fetches and view steps. The send steps test status themselves:
    /// attachments and comments also accept AlreadyExist, audits accept NotModified, and record
    /// sends accept only OK.
    /// </summary>
    private bool IsOperationComplete(ResourceOperationResult opResult)
    {
        return opResult.Status == ResourceAccess.OK || opResult.Status == ResourceAccess.NotModified;
    }

    /// <summary>
    /// Loads the records of one local view that are missing or stale. A missing view keeps the
    /// incoming result; a failed load or an exception is logged, and only a failed load replaces
    /// the result.
    /// </summary>
    private ResourceOperationResult SyncInstancesFromInstanceView(int viewId, ResourceOperationResult operationResult, int coId)
    {
        try
        {
            var localInstView = _instanceViewController.GetInstanceView(coId, viewId);
            if (localInstView == null)
            {
                return operationResult;
            }
            ResourceOperationResult result = SyncInstancesFromIfNeed(coId, localInstView);
            if (IsOperationComplete(result))
            {
                return operationResult;
            }
            operationResult = result;
            Logger.Error($"Sync instances for instanceView with coId '{coId}', " +
                         $"viewId '{viewId}' returns error: {result.ErrorMessage}");
        }
        catch (Exception e)
        {
            Logger.Error($"Sync instances from instanceView with coId ='{coId}', " +
                         $"viewId ='{viewId}'throws exception: {e.Message} {e.StackTrace}", e);
        }
        return operationResult;
    }

    // ReSharper disable once CognitiveComplexity
    private ResourceOperationResult SyncInstancesFromIfNeed(int coId, CustomInstanceView instView)
    {
        // Walks every group of the view and collects ids whose local copy is missing or older than
        // the LastUpdateTime the view holds for it. Example: view time 120 and local time 100
        // means the record is loaded again; equal times leave it. Local copies are looked up one
        // group at a time, reusing instancesIds.
        var operationResult = new ResourceOperationResult(FakeId, ResourceAccess.OK, "");
        var instancesIds = new List<int>();
        var idsForSync = new List<int>();
        instView.ListGroups.ToList().ForEach(ciGroup =>
        {
            instancesIds.Clear();
            instancesIds.AddRange(ciGroup.ListCustomInstance.Select(x => x.Id).ToList());

            IList<CustomInstance> fullInstances = _instanceController.GetModel().GetSpecifiedLocalInstances(instancesIds, coId);
            ciGroup.ListCustomInstance.ToList().ForEach(instance =>
            {
                CustomInstance fullInstance = fullInstances.FirstOrDefault(x => x.CiId == instance.Id);
                if (fullInstance == null || fullInstance.Time < instance.LastUpdateTime)
                {
                    idsForSync.Add(instance.Id);
                }
            });
        });
        
        if (idsForSync.Count > 0)
        {
            // All collected ids go in one call, split into packets of GetRecordsLimit; on success
            // each id's presaves are deleted, and on failure the presaves stay and the failure is
            // returned.
            ResourceOperationResult result = _instanceController.SyncInstancesForSync(idsForSync, coId, GetRecordsLimit());
            if (IsOperationComplete(result))
            {
                foreach (int instanceId in idsForSync)
                {
                    _presaveInstanceResource.DeleteAll(coId, instanceId);
                }
            }
            else
            {
                operationResult = result;
            }
        }
        return operationResult;
    }

    /// <summary>
    /// Downloads the model's referenced views when there are any; an empty reference list keeps the
    /// incoming result.
    /// </summary>
    private ResourceOperationResult SyncInstanceViewsFromReferences(ResourceOperationResult operationResult, int coId, IJsEnvironment js)
    {
        IList<int> viewIds = _instanceRefViewResource.GetList(coId);
        if (viewIds.Count > 0)
        {
            operationResult = SyncInstanceViews(viewIds, coId, operationResult, js);
        }
        return operationResult;
    }

    /// <summary>
    /// Used when the model needs no new records: fetches the next page of each referenced view that
    /// still passes its condition script, then loads those views' stale records. Failures are only
    /// logged and nothing is returned.
    /// </summary>
    private void SyncInstancesFromReferencesInstanceViews(int coId)
    {
        IList<int> availableViewIds = AvailableForSyncViews(coId);
        if (availableViewIds.Count == 0)
        {
            return;
        }
        SyncInstanceViewsWithOffset(availableViewIds, coId);
        var resultForReturn = new ResourceOperationResult(-1, ResourceAccess.Unknown, "");
        resultForReturn = SyncInstancesFromInstanceViews(resultForReturn, coId, availableViewIds);
    }

    /// <summary>
    /// Same steps as the overload above, using the environment of the running model sync.
    /// </summary>
    private void SyncInstancesFromReferencesInstanceViews(int coId, IJsEnvironment js)
    {
        IList<int> availableViewIds = AvailableForSyncViews(coId, js);
        if (availableViewIds.Count == 0)
        {
            return;
        }
        SyncInstanceViewsWithOffset(availableViewIds, coId);
        var resultForReturn = new ResourceOperationResult(-1, ResourceAccess.Unknown, "");
        resultForReturn = SyncInstancesFromInstanceViews(resultForReturn, coId, availableViewIds);
    }

    /// <summary>
    /// Коллекция id только тех тех инстанс-вьюшек, которые все еще остались сконфигурированными как референсы для данной модели.
    /// </summary>
    /// <param name="coId">Модель</param>
    private IList<int> AvailableForSyncViews(int coId)
    {
        // Builds a short-lived environment for the check and disposes it even when the filtering
        // throws.
        var jsEnvironment = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(coId));
        try
        {
            return AvailableForSyncViews(coId, jsEnvironment);
        }
        finally
        {
            jsEnvironment.Dispose();
        }
    }

    /// <summary>
    /// Коллекция id только тех тех инстанс-вьюшек, которые все еще остались сконфигурированными как референсы для данной модели.
    /// </summary>
    /// <param name="coId">Модель</param>
    private IList<int> AvailableForSyncViews(int coId, IJsEnvironment js)
    {
        // A view qualifies only if it is in the model's reference list, is still among the model's
        // views, and has a non-empty ConditionScript that evaluates to true.
        IList<int> viewIds = _instanceRefViewResource.GetList(coId);
        return _viewController.GetEntriesBy(coId)
            .Where(x => viewIds.Contains(x.Id) && IsHasAccessByCondition(x, js))
            .Select(x => x.Id).ToList();
    }

    /// <summary>
    /// An empty or null ConditionScript denies sync here, unlike FilterVisibleClientViews, which
    /// evaluates whatever script the view has.
    /// </summary>
    private static bool IsHasAccessByCondition(CustomView view, IJsEnvironment js)
    {
        return !string.IsNullOrEmpty(view.ConditionScript) && js.CalculateFunction(view.ConditionScript, false, false);
    }

    /// <summary>
    /// One page per view per call; stops as soon as IsNeedSkip turns true, and a failing view is
    /// logged without stopping the others.
    /// </summary>
    private void SyncInstanceViewsWithOffset(IList<int> viewIds, int coId)
    {
        foreach (int viewId in viewIds)
        {
            if (IsNeedSkip) return;
            ResourceOperationResult result = _instanceViewController.SyncNextInstancesOfViewFromServerByOffsetSync(coId, viewId);
            if (IsOperationComplete(result))
            {
                continue;
            }
            Logger.Error($"Sync next instanceView with coId '{coId}', viewId '{viewId}' " +
                         $"returns error: {result.ErrorMessage}");
        }
    }

    /// <summary>
    /// Threads the result through each view, so the last failing view's result is what comes back.
    /// </summary>
    private ResourceOperationResult SyncInstancesFromInstanceViews(ResourceOperationResult operationResult, int coId, IList<int> viewIds)
    {
        foreach (int viewId in viewIds)
        {
            operationResult = SyncInstancesFromInstanceView(viewId, operationResult, coId);
        }
        return operationResult;
    }

    /// <summary>
    /// Sends each pending attachment of a record with CiId 0 or above according to its status;
    /// statuses not listed are left alone and count as OK, and AlreadyExist counts as success. An
    /// exception is logged at Debug level and skips the remaining attachments without touching
    /// commonResult.
    /// </summary>
    private void SyncingAttachmentsIfNeed(int coId, ref ResourceOperationResult commonResult)
    {
        const string methodTag = nameof(SyncingAttachmentsIfNeed) + "| ";
        try
        {
            foreach (var attachment in _instanceController.GetNeedSyncAttachments(coId))
            {
                if (attachment.CiId >= 0)
                {
                    ResourceOperationResult result = new ResourceOperationResult(FakeId, ResourceAccess.OK, "");
                    switch (attachment.Status)
                    {
                        case CustomAttachmentStatuses.Created:
                        case CustomAttachmentStatuses.NotSynced:
                        case CustomAttachmentStatuses.Updated:
                            result = CreateAttachment(attachment);
                            break;
                        case CustomAttachmentStatuses.Duplicated:
                            result = DuplicateAttachment(attachment);
                            break;
                        case CustomAttachmentStatuses.Linked:
                            result = LinkAttachment(attachment);
                            break;
                        case CustomAttachmentStatuses.Deleted:
                            result = DeleteAttachment(attachment);
                            break;
                    }
                    if (result.Status != ResourceAccess.OK && result.Status != ResourceAccess.AlreadyExist)
                    {
                        commonResult = result;
                    }
                }
            }
        }
        catch (Exception e)
        {
            Logger.Debug(methodTag + e.Message + " " + e.StackTrace, e);
        }
    }

    private ResourceOperationResult CreateAttachment(CustomAttachment attachment)
    {
        return _instanceController.CreateAttachmentSync(
            attachment.CoId,
            attachment.CiId,
            new AttachmentInfo(attachment),
            attachment.FieldId,
            attachment.IsFileField);
    }

    /// <summary>
    /// Duplicate and link both point the new attachment at SourceAttachmentId, sent as -1 when it
    /// is missing.
    /// </summary>
    private ResourceOperationResult DuplicateAttachment(CustomAttachment attachment)
    {
        return _instanceController.DuplicateAttachmentSync(
            attachment.CoId,
            attachment.CiId,
            attachment.SourceAttachmentId ?? -1,
            attachment.FieldId);
    }

    private ResourceOperationResult LinkAttachment(CustomAttachment attachment)
    {
        return _instanceController.LinkAttachmentSync(
            attachment.CoId,
            attachment.CiId,
            attachment.SourceAttachmentId ?? -1,
            attachment.FieldId);
    }

    /// <summary>
    /// Delete is addressed by the attachment's own id together with model and record.
    /// </summary>
    private ResourceOperationResult DeleteAttachment(CustomAttachment attachment)
    {
        return _instanceController.DeleteAttachmentSync(
            attachment.Id,
            attachment.CoId,
            attachment.CiId);
    }

    /// <summary>
    /// Sends all unsent comments of the model in one call; OK and AlreadyExist count as success,
    /// and an exception is logged at Debug level and leaves commonResult unchanged.
    /// </summary>
    private void SyncingCommentsIfNeed(int coId, ref ResourceOperationResult commonResult)
    {
        const string methodTag = nameof(SyncingCommentsIfNeed) + "| ";
        try
        {
            ResourceOperationResult result = _instanceController.SendNotSyncCommentsSync(coId);
            if (result.Status != ResourceAccess.OK && result.Status != ResourceAccess.AlreadyExist)
            {
                commonResult = result;
            }
        }
        catch (Exception e)
        {
            Logger.Debug(methodTag + e.Message + " " + e.StackTrace, e);
        }
    }
    
    /// <summary>
    /// Creates server shapes for NotSynced, Inserted and Updated records whose GeoJson field has no server id yet.
    /// </summary>
    private void SyncGeoJsonsIfNeed(int coId, IList<CustomInstance> notSyncInstances, ref ResourceOperationResult commonResult)
    {
        // Only these three statuses can get a new shape; records marked Deleting and others are
        // ignored.
        List<CustomInstance> records = notSyncInstances.Where(x => x.Status == CustomInstanceStatuses.NotSynced
                                                                   || x.Status == CustomInstanceStatuses.Inserted
                                                                   || x.Status == CustomInstanceStatuses.Updated).ToList();

        if (!records.Any())
        {
            Logger.Debug($"SyncGeoJsonsIfNeed cancelled. Has no records for sync: coId = {coId}");
            return;
        }

        // Copied once so the per-record Contains checks below do not run the field query again.
        List<int> geoJsonFieldsIds = GetGeoJsonsFieldsIds(coId).ToList();

        if (!geoJsonFieldsIds.Any())
        {
            Logger.Debug($"SyncGeoJsonsIfNeed cancelled. " +
                         $"Model.coId = {coId} not contains fields with type = {CustomFieldType.GeoJson}");
            return;
        }

        foreach (var record in records)
        {
            SyncRecordGeoJsons(record, geoJsonFieldsIds, ref commonResult);
        }

    }

    /// <summary>
    /// The returned sequence is lazy over the field list; SyncGeoJsonsIfNeed copies it with ToList.
    /// </summary>
    private IEnumerable<int> GetGeoJsonsFieldsIds(int coId)
    {
        IList<ICustomField> fields = _fieldController.GetCustomFields(coId);
        if (fields == null || fields.Count == 0)
        {
            return new List<int>();
        }

        return fields
            .Where(x => x.FieldType == CustomFieldType.GeoJson)
            .Select(x => x.Id);
    }

    /// <summary>
    /// Every GeoJson field of the record is handled; each non-OK outcome overwrites commonResult,
    /// so the last failing field wins.
    /// </summary>
    private void SyncRecordGeoJsons(CustomInstance record, IEnumerable<int> geoJsonFieldsIds,
        ref ResourceOperationResult commonResult)
    {
        foreach (CustomDynamicParam geoJsonParam in record.DynamicParams.Where(x => geoJsonFieldsIds.Contains(x.Id)))
        {
            var  result = SyncGeoJsonParam(record.CoId, record.CiId, geoJsonParam);

            if (result.Status != ResourceAccess.OK)
            {
                commonResult = result;
            }
        }

    }

    private ResourceOperationResult SyncGeoJsonParam(int coId, int ciId, CustomDynamicParam geoJsonParam)
    {
        // Example: "57" returns OK with id 57 and leaves the field alone; "0" creates a new shape.
        // Values below -1 also lead to creation.
        int geoJsonId = DeserializeGeoJsonId(geoJsonParam.Value);

        if (geoJsonId == -1)
        {
            //Failed to deserialize param.Value to geojson Id. Something wrong...
            return new ResourceOperationResult(FakeId, ResourceAccess.BadRequest, "");
        }

        if (geoJsonId > 0)
        {
            //This geo_json already synced
            return new ResourceOperationResult(geoJsonId, ResourceAccess.OK, "");
        }

        // Reports the outcome of the create call, which holds the new id on success.
        return SyncGeoJson(coId, ciId, geoJsonParam.Id);
    }

    private int DeserializeGeoJsonId(string paramValue)
    {
        return paramValue.ToNumeric();
    }

    private ResourceOperationResult SyncGeoJson(int coId, int ciId, int fieldId)
    {
        // The field is written only when the shape was created.
        ResourceOperationResult result = _geoJsonController.CreateNewGeoJson(coId, fieldId);
        if (result.Status != ResourceAccess.OK)
        {
            return result;
        }

        // Written as decimal text, so a later pass parses it as a positive id and SyncGeoJsonParam
        // skips creation.
        _instanceController.SetCustomFieldValue(
            coId,
            ciId,
            fieldId,
            CustomFieldType.GeoJson,
            $"{result.Id}", //Remote
            $"{result.Id}" //View
            );
        return result;
    }

    /// <summary>
    /// Sends records with status Updated; the reference handling shared with creation is in
    /// CreatingUpdatingInstancesIfNeed.
    /// </summary>
    private void UpdatingInstancesIfNeed(IList<CustomInstance> notSyncInstances, ref ResourceOperationResult commonResult)
    {
        CreatingUpdatingInstancesIfNeed(notSyncInstances, ref commonResult, "UpdatingInstancesIfNeed", CustomInstanceStatuses.Updated,
            (instance) => _instanceController.UpdateInstanceSync(instance,0,0));
    }

    // ReSharper disable once CyclomaticComplexity
    private void CreatingUpdatingInstancesIfNeed(
        IList<CustomInstance> notSyncInstances,
        ref ResourceOperationResult commonResult,
        string logsPrefix,
        CustomInstanceStatuses status,
        Func<CustomInstance, ResourceOperationResult> SubmitFunc)
    {
        // For each record of the given status, first makes every Record and RecordList field point
        // at server records: referenced records still marked Inserted are created through
        // CreatingInstancesIfNeed, which may recurse, and the field is rewritten with the server
        // ids. Only then is the record submitted; a reference that can't be resolved holds the
        // record back. Any exception is logged and ends the whole batch.
        try
        {
            List<CustomInstance> instances = notSyncInstances?.Where(x => x.Status == status).ToList() ?? new List<CustomInstance>();
            if (instances.Count == 0)
            {
                return;
            }
            Logger.Trace($"{logsPrefix}| for CoId = {instances.FirstOrDefault()?.CoId}, " +
                           $"[{string.Join(", ", instances.Select(x => x.CiId))}]");
            // Reference fields are read once using the first record's model, so all records passed
            // in are expected to share one model.
            List<ICustomField> fields = _fieldController.GetModel()
                .GetCustomFields(instances.FirstOrDefault()?.CoId ?? FakeId)
                ?.Where(x => x.FieldType == CustomFieldType.Record || x.FieldType == CustomFieldType.RecordList)
                .ToList();
            foreach (CustomInstance instance in instances)
            {
                var hasReferences = false;
                var canSync = true;
                foreach (ICustomField field in fields)
                {
                    switch (field)
                    {
                        case ICustomFieldReference customFieldRef
                            when field.FieldType == CustomFieldType.Record:
                            CustomDynamicParam valueRecord =
                                instance.DynamicParams.FirstOrDefault(x => x.Id == field.Id);
                            var recordId = valueRecord?.DefaultValue?.Id ??
                                           (valueRecord?.Value?.ToNumeric() ?? 0);
                            // Only negative ids are resolved; a zero or positive id is kept, and
                            // continue here moves on to the next field.
                            if (recordId >= 0) //isRefCi
                            {
                                continue;
                            }
                            CustomInstance recordInstance = _instanceController.GetInstanceBy(customFieldRef.ReferenceCoId, recordId);
                            // Setting canSync to false and break leave only the switch; the field
                            // loop carries on, but the record will not be sent.
                            if (recordInstance == null)
                            {
                                Logger.Trace($"{logsPrefix}| refInstance == null; instance.CoId = " +
                                               $"{instance.CoId}, instance.CiId = {instance.CiId}, " +
                                               $"Error while sync reference field, " +
                                               $" ReferenceCoId = {customFieldRef.ReferenceCoId} ciId = {recordId}");
                                canSync = false;
                                break;
                            }
                            // A referenced record still waiting to be created is created now, and
                            // reloaded on success to read its server id.
                            if (recordInstance?.Status == CustomInstanceStatuses.Inserted)
                            {
                                hasReferences = true;
                                var res = new ResourceOperationResult(FakeId, ResourceAccess.OK, "");
                                CreatingInstancesIfNeed(new List<CustomInstance> {recordInstance}, ref res);
                                if (res.Status == ResourceAccess.OK)
                                {
                                    recordInstance = _instanceController.GetInstanceBy(customFieldRef.ReferenceCoId, recordId);
                                }
                            }
                            // A positive Id marks a server record, and that id replaces the local
                            // one in the field; for example a reference to local -7 created as 315
                            // rewrites the field to "315". hasReferences makes the submit below
                            // reload the record.
                            if (recordInstance?.Id > 0)
                            {
                                _instanceController.SetCustomFieldValue(instance.CoId, instance.CiId, valueRecord.Id, field.FieldType,
                                    $"{recordInstance.Id}",
                                    $"{recordInstance.Id}");
                                hasReferences = true;
                            }
                            else
                            {
                                Logger.Trace($"{logsPrefix}| instance.CoId = {instance.CoId}, instance.CiId = {instance.CiId}, " +
                                               $"Error while sync reference field, " +
                                               $" ReferenceCoId = {customFieldRef.ReferenceCoId} ciId = {recordId}");
                                canSync = false;
                                break;
                            }
                            break;
                        case ICustomFieldReferenceToList customFieldRtl
                            when field.FieldType == CustomFieldType.RecordList:
                            CustomDynamicParam valueRecordList = instance.DynamicParams.FirstOrDefault(x => x.Id == field.Id);
                            // Ids come from the resolved DefaultValues when present, otherwise
                            // from parsing Value as a numeric array; zeros are dropped.
                            var recordIds = valueRecordList?.DefaultValues != null
                                ? valueRecordList.DefaultValues.Select(x => x.Id).ToList()
                                : valueRecordList?.Value?.ToNumericArray()?.ToList() ?? new List<int>();
                            recordIds = recordIds.Where(y => y != 0).ToList();
                            if (recordIds?.Count > 0)
                            {
                                // Only referenced records still marked Inserted are created;
                                // records already synced keep their ids.
                                IList<CustomInstance> rtlInstances =
                                    _instanceController.GetSpecifiedInstances(recordIds, customFieldRtl.ReferenceCoId)
                                        ?.Where(x => x.Status == CustomInstanceStatuses.Inserted).ToList();
                                if (rtlInstances?.Count > 0)
                                {
                                    hasReferences = true;
                                    var res = new ResourceOperationResult(FakeId, ResourceAccess.OK, "");
                                    CreatingInstancesIfNeed(rtlInstances, ref res);
                                    if (res.Status != ResourceAccess.OK)
                                    {
                                        string rtlIds = "[" + string.Join(",", rtlInstances.Select(x => x.Id)) + "]";
                                        Logger.Trace($"{logsPrefix}| instance.CoId = {instance.CoId}, instance.CiId = {instance.CiId}, " +
                                                       $"Error while sync RTL field, " +
                                                       $" rtlField.RtlCoId = {customFieldRtl.ReferenceCoId} rtlIds = {rtlIds}");
                                        canSync = false;
                                        break;
                                    }
                                    //Для созданных записей получить серверные PK
                                    rtlInstances = _instanceController.GetSpecifiedInstances(rtlInstances.Select(x => x.Id).ToList(),
                                        customFieldRtl.ReferenceCoId);
                                    //Заменить локальный ids на серверные
                                    var remoteRecIds = recordIds.Select(i =>
                                        rtlInstances.FirstOrDefault(x => x.InitialCiId == i)?.Id ?? i).ToList();
                                    // Each id is mapped to the reloaded record whose InitialCiId
                                    // equals it, and ids with no match are kept. Example: [-3, 12]
                                    // where -3 was created as 40 becomes "[40,12]", written as
                                    // both the remote and the displayed value.
                                    var remoteRecHash = "[" + string.Join(",", remoteRecIds) + "]";
                                    _instanceController.SetCustomFieldValue(instance.CoId, instance.CiId, valueRecordList.Id, field.FieldType,
                                        remoteRecHash,
                                        remoteRecHash);
                                }
                            }
                            break;
                    }
                }
                if (canSync)
                {
                    // Subscribers hear about the send before it starts; presaves for the record
                    // are deleted before the submit, so they are gone even if the submit fails.
                    RaiseSendingEditedOnGridEvent(instance.CoId, instance.Id);
                    if (_presaveInstanceResource.Get(instance.CoId, instance.Id).Count > 0)
                    {
                        Logger.Trace($"{logsPrefix}| Remove presaves: coId = {instance.CoId}, ciId = {instance.Id}");
                        _presaveInstanceResource.DeleteAll(instance.CoId, instance.Id);
                    }
                    // When a reference field was rewritten, the record is reloaded so the submit
                    // carries the new ids; otherwise the object from the pending list is sent as
                    // it is.
                    ResourceOperationResult result = SubmitFunc?.Invoke(hasReferences
                        ? _instanceController.GetInstanceBy(instance.CoId, instance.Id)
                        : instance);
                    if (result.Status != ResourceAccess.OK)
                    {
                        commonResult = result;
                    }
                    RaiseSendCompleteEvent(instance.CoId, instance.Id);
                }
                else if (commonResult.Status == ResourceAccess.OK)
                {
                    // A held-back record turns an otherwise successful run into NotModified; an
                    // earlier failure is left in place.
                    commonResult = NotModifiedOperationResult;
                    Logger.Trace($"{logsPrefix}| canSync = {canSync}; instance.CoId = {instance.CoId}, instance.CiId = {instance.CiId}, " +
                                   "commonResult change from OK to NotModified");
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error($"{logsPrefix}| {ex.Message} {ex.StackTrace}", ex);
        }
    }

    /// <summary>
    /// Sends records with status Inserted; also called for referenced records during another send,
    /// each time with its own result holder.
    /// </summary>
    private void CreatingInstancesIfNeed(IList<CustomInstance> notSyncInstances, ref ResourceOperationResult commonResult)
    {
        CreatingUpdatingInstancesIfNeed(notSyncInstances, ref commonResult, "CreatingInstancesIfNeed", CustomInstanceStatuses.Inserted,
            (instance) => _instanceController.CreateInstanceSync(instance, 0, 0, 0, 0));
    }

    /// <summary>
    /// Records with status NotSynced are passed to SyncInstancesForSync, the same batched call that
    /// loads stale view records; on success their presaves are deleted, and on failure the result
    /// is reported and the presaves stay.
    /// </summary>
    private void SyncingInstancesIfNeed(int coId, IList<CustomInstance> notSyncInstances, ref ResourceOperationResult commonResult)
    {
        const string methodTag = nameof(SyncingInstancesIfNeed) + "| ";
        try
        {
            List<CustomInstance> notSyncedInstances = notSyncInstances.Where(x => x.Status == CustomInstanceStatuses.NotSynced).ToList();
            if (notSyncedInstances.Count == 0)
                return;
            var ciIds = notSyncedInstances.Select(x => x.CiId).ToList();
            ResourceOperationResult result = _instanceController.SyncInstancesForSync(ciIds, coId, GetRecordsLimit());
            if (IsOperationComplete(result))
            {
                foreach (int ciId in ciIds)
                {
                    _presaveInstanceResource.DeleteAll(coId, ciId);
                }
                return;
            }
            commonResult = result;
        }
        catch (Exception e)
        {
            Logger.Error(methodTag + e.Message + " " + e.StackTrace, e);
        }
    }

    /// <summary>
    /// Each record marked Deleting is deleted separately; an exception is logged and the loop goes
    /// on with the next record.
    /// </summary>
    private void DeletingInstancesIfNeed(IList<CustomInstance> notSyncInstances, ref ResourceOperationResult commonResult)
    {
        const string methodTag = nameof(DeletingInstancesIfNeed) + "| ";
        var instancesForDelete = notSyncInstances.Where(x => x.Status == CustomInstanceStatuses.Deleting);
        foreach (CustomInstance instance in instancesForDelete.ToList())
        {
            try
            {
                ResourceOperationResult result = _instanceController.DeleteInstanceSync(instance);
                if (result.Status != ResourceAccess.OK)
                {
                    commonResult = result;
                }
            }
            catch (Exception e)
            {
                Logger.Error(methodTag + e.Message + " " + e.StackTrace, e);
            }
        }
    }

    /// <summary>
    /// Метод обновляет локальные instViews, в которые попали синхронизированные ранее записи и фильтрует для них.
    /// Если какой либо из скриптов отработает с ошибкой - мы не будем обновлять данный instView.
    /// </summary>
    /// <param name="coId"></param>
    /// <param name="priorityViewId">Представление, которое имеет приоритет (открытое сейчас). -1 в случае, если меняется фильтр или никакая вьюшка не открыта</param>
    /// <param name="instances">Актуальные синхронизированные инстансы</param>
    private void FilteredNewInstancesAndUpdateInstanceViews(
        int coId,
        int priorityViewId,
        IList<CustomInstance> instances,
        ref ResourceOperationResult commonResult)
    {
        // Views are fed the local copies of the passed records, reloaded by local id, and records
        // marked Deleted or Excluded are removed from them.
        IList<CustomInstance> syncedInstances = _instanceController.GetModel().GetSpecifiedLocalInstances(instances.Select(x => x.Id).ToList(),
            coId);
        var deletedInstances = instances.Where(
                x => x.Status == CustomInstanceStatuses.Deleted || x.Status == CustomInstanceStatuses.Excluded)
            .Select(y => y.Id)
            .ToList();
        // The open view is patched synchronously and is the only part here that can change
        // commonResult; it is not checked for visibility.
        if (priorityViewId > 0)
        {
            var priorView = _viewController.GetEntryBy(coId, priorityViewId);
            commonResult = FilteredNewInstancesAndUpdateInstanceViews(coId,
                syncedInstances,
                deletedInstances,
                new[] {priorView},
                commonResult);
        }
        IList<CustomView> allViews = _viewController.GetEntriesBy(coId);
        IList<CustomView> visibleClientViews = FilterVisibleClientViews(allViews, coId);
        if (priorityViewId > 0)
        {
            // The open view is dropped from the list so the background pass does not patch it
            // again; Remove with no match does nothing.
            visibleClientViews.Remove(visibleClientViews.FirstOrDefault(x => x.Id == priorityViewId));
        }
        if (visibleClientViews.Count > 0)
        {
            // The remaining views are patched on a pool thread; this method does not wait for it,
            // and its result is discarded.
            Task.Factory.StartNew(() =>
            {
                _ = FilteredNewInstancesAndUpdateInstanceViews(coId,
                    syncedInstances,
                    deletedInstances,
                    visibleClientViews,
                    NotModifiedOperationResult);
            });
        }
    }

    /// <summary>
    /// Audits are read once and handled as deletes, then creates, then updates; an exception is
    /// logged at Debug level and skips the kinds not yet handled.
    /// </summary>
    private void SyncingAuditsIfNeed(int coId, ref ResourceOperationResult commonResult)
    {
        const string methodTag = nameof(SyncingAuditsIfNeed) + "| ";
        try
        {
            IList<CustomFieldAudit> audits = _fieldAuditController.GetNotSyncAudits(coId);
            commonResult = DeleteAuditsIfNeed(audits, commonResult);
            commonResult = CreateAuditsIfNeed(audits, commonResult);
            commonResult = UpdateAuditsIfNeed(audits, commonResult);
        }
        catch (Exception e)
        {
            Logger.Debug(methodTag + e.Message + " " + e.StackTrace, e);
        }
    }

    private ResourceOperationResult DeleteAuditsIfNeed(IList<CustomFieldAudit> notSyncAudits, ResourceOperationResult commonResult)
    {
        // A delete is sent for every Deleted audit, with no status check or de-duplication; OK and
        // NotModified count as success.
        IEnumerable<CustomFieldAudit> instancesForDelete = notSyncAudits.Where(x => x.AuditType == AuditTypes.Deleted);
        foreach (CustomFieldAudit audit in instancesForDelete)
        {
            ResourceOperationResult result = _fieldAuditController.DeleteAuditRecords(audit.CoId, audit.CiId);
            if (result.Status != ResourceAccess.OK && result.Status != ResourceAccess.NotModified)
            {
                commonResult = result;
            }
        }
        return commonResult;
    }

    private ResourceOperationResult CreateAuditsIfNeed(IList<CustomFieldAudit> notSyncAudits, ResourceOperationResult commonResult)
    {
        IEnumerable<CustomFieldAudit> instancesForInsert = notSyncAudits.Where(x => x.AuditType == AuditTypes.Created);
        // Only the first audit per record leads to a call, and only for a record whose status is
        // Synced; a record not yet synced is skipped, and since its id is already in ciIds, its
        // later audits are skipped too.
        var ciIds = new List<int>();
        foreach (CustomFieldAudit audit in instancesForInsert)
        {
            if (ciIds.Contains(audit.CiId))
            {
                continue;
            }
            ciIds.Add(audit.CiId);
            CustomInstance instance = _instanceController.GetInstanceBy(audit.CoId, audit.CiId);
            if (instance?.Status != CustomInstanceStatuses.Synced)
            {
                continue;
            }
            ResourceOperationResult result = _fieldAuditController.CreateAuditRecords(audit.CoId, audit.CiId);
            if (result.Status != ResourceAccess.OK && result.Status != ResourceAccess.NotModified)
            {
                commonResult = result;
            }
        }
        return commonResult;
    }

    private ResourceOperationResult UpdateAuditsIfNeed(IList<CustomFieldAudit> notSyncAudits, ResourceOperationResult commonResult)
    {
        IEnumerable<CustomFieldAudit> instancesForUpdate = notSyncAudits.Where(x => x.AuditType == AuditTypes.Updated);
        // Same per-record rule as creation: one call per record, and only when the record is
        // Synced.
        var ciIds = new List<int>();
        foreach (CustomFieldAudit audit in instancesForUpdate)
        {
            if (ciIds.Contains(audit.CiId))
            {
                continue;
            }
            ciIds.Add(audit.CiId);
            CustomInstance instance = _instanceController.GetInstanceBy(audit.CoId, audit.CiId);
            if (instance?.Status != CustomInstanceStatuses.Synced)
            {
                continue;
            }
            ResourceOperationResult result = _fieldAuditController.UpdateAuditRecords(audit.CoId, audit.CiId);
            if (result.Status != ResourceAccess.OK && result.Status != ResourceAccess.NotModified)
            {
                commonResult = result;
            }
        }
        return commonResult;
    }

    #region HasPermissionForAccess

    /// <summary>
    /// An unknown model id is treated as not syncable.
    /// </summary>
    private bool CanSyncInstances(int coId)
    {
        CustomObject co = _objectController.GetCustomObjectBy(coId);
        return co != null && CanSyncInstances(co);
    }

    /// <summary>
    /// Three gates, checked in order: the alias is not in the remote exclude list, the model's
    /// AccessScript passes ("true" when null), and the Access permission rule passes. The script
    /// environment is disposed on each return path.
    /// </summary>
    private bool CanSyncInstances(CustomObject co)
    {
        if (IsModelSyncExclude(co.Alias))
        {
            Logger.Trace($"co with id '{co.Id}', alias '{co.Alias}' is excluded");
            return false;
        }
        IJsEnvironment js = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(co.Id));
        js.SetLoggingSilent(true);
        if (!js.CalculateFunction(co.AccessScript ?? "true", false, false))
        {
            js.Dispose();
            return false;
        }

        if (!HasPermissionForAccess(co.Id, js))
        {
            js.Dispose();
            return false;
        }

        js.Dispose();
        return true;
    }

    private bool HasPermissionForAccess(int coId, IJsEnvironment js)
    {
        // No Access permission means access is allowed; otherwise its Rule decides.
        CustomPermission accessPermission = GetPermissionsBy(coId)
            .FirstOrDefault(x => x.Action == PermissionNames.Access.GetDescription());
        return accessPermission == null || js.CalculateFunction(accessPermission.Rule, false, false);
    }

    private IList<CustomPermission> GetPermissionsBy(int coId)
    {
        // Local permissions are used when any exist; an empty list triggers a server sync for the
        // model and a re-read, which may still be empty.
        IList<CustomPermission> localPermissions = _customPermissionController.GetEntriesBy(coId);
        if (localPermissions.Count > 0)
        {
            return localPermissions;
        }
        _customPermissionController.SyncForCoBySync(coId);
        return _customPermissionController.GetEntriesBy(coId);
    }

    #endregion

    #region EventsInvokes

    private void RaiseSendingEditedOnGridEvent(int coId, int ciId)
    {
        SendingEditedOnGridEvent?.Invoke(this, new CustomItemsIdsArgs(coId, ciId));
    }

    private void RaiseSendCompleteEvent(int coId, int ciId)
    {
        SendCompleteEvent?.Invoke(this, new CustomItemsIdsArgs(coId, ciId));
    }

    #endregion
}
