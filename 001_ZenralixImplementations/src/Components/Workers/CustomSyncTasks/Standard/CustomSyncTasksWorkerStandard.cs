/*
 * Runs queued sync tasks stored as records of the "mc_custom_sync" custom object. Each record
 * names a JSON scope of instance ids to download for one user. StartNextTask first checks that the
 * object and its status, user, time, condition, error, scope and duration fields exist with the
 * expected types. It then resumes any task whose sync was cut short, loads candidate tasks from
 * the portal (or from the local store when the portal returns none), and keeps the New,
 * current-user, not-yet-obsolete ones. Each chosen task goes through CheckTaskAndSyncScope: it
 * evaluates the task's condition, size-checks its scope, downloads missing or stale instances in
 * one batch, and writes Completed or Error back onto the task. The running task's id, start second
 * and computed hashes are kept in the shared sync settings, so the next call can resume a run that
 * stopped midway.
 */
using System.Linq;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Workers.CustomSyncTasks;
using Zenralix.Interfaces.Components.Workers.CustomSyncTasks.Beans;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Components.UserProfiles.Models;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;

namespace Zenralix.Implementations.Components.Workers.CustomSyncTasks.Standard;

/// <summary>
/// Keeps no mutable state of its own; every value that must survive between calls is read from and
/// written to the injected ISyncCiSettings.
/// </summary>
public class CustomSyncTasksWorkerStandard : ICustomSyncTasksWorker
{
    #region Consts
    /// <summary>
    /// Option names are compared with Equals against each option's Name, so they must match
    /// exactly, case included; a missing option makes StartNextTask return before touching any
    /// task.
    /// </summary>
    private const string NewStatusName = "New";
    private const string ErrorStatusName = "Error";
    private const string CompletedStatusName = "Completed";
    /// <summary>
    /// Ceiling on the total number of ids across all scope items of one task, used when remote
    /// settings supply no CustomSyncRecordsLimit.
    /// </summary>
    private const int DefaultCustomSyncRecordsLimit = 1000;
    /// <summary>
    /// Marks "no unfinished task" in NotCompletedCustomTaskId, and is also passed as a placeholder
    /// id to the V2 portal query and to the initial operation result.
    /// </summary>
    private const int FakeId = -1;
    #endregion

    #region Fields
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomSyncTasksWorkerStandard>();

    private readonly ICustomObjectController _objectController;
    private readonly ICustomFieldController _fieldController;
    private readonly ICustomViewController _viewController;
    private readonly ICustomInstanceController _instanceController;
    private readonly ICustomInstanceViewController _instanceViewController;
    private readonly IRemoteSettingsController _remoteSettings;
    private readonly ISyncCoSettings _syncCoSettings;
    private readonly ISyncCiSettings _syncCiSettings;
    private readonly IServerTimeProviderReadOnly _timeProvider;
    private readonly IUserProfileController _userProfileController;
    private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
    private readonly IL10NProvider _l10NProvider;
    private readonly IFilterCalculationService _filterCalculationService;
    #endregion

    #region Properties
    /// <summary>
    /// Packet size passed to every instance sync request; falls back to 15 when the settings
    /// controller or its settings are null, and is read afresh on each use.
    /// </summary>
    private int RecordsLimit => _remoteSettings?.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;

    private int CustomSyncRecordsLimit => _remoteSettings?.GetRemoteSettings()?.CustomSyncRecordsLimit ?? DefaultCustomSyncRecordsLimit;
    #endregion

    #region init

    /// <summary>
    /// Only stores the dependencies; none is checked for null here and nothing is fetched until
    /// StartNextTask runs.
    /// </summary>
    public CustomSyncTasksWorkerStandard(
        ICustomObjectController objectController,
        ICustomFieldController fieldController,
        ICustomViewController viewController,
        ICustomInstanceController instanceController,
        ICustomInstanceViewController instanceViewController,
        IRemoteSettingsController remoteSettings,
        ISyncCoSettings syncCoSettings,
        ISyncCiSettings syncCiSettings,
        IServerTimeProviderReadOnly timeProvider,
        IUserProfileController userProfileController,
        IJsEnvironmentBuilder jsEnvironmentBuilder,
        IL10NProvider l10NProvider,
        IFilterCalculationService filterCalculationService
    )
    {
        _objectController = objectController;
        _fieldController = fieldController;
        _viewController = viewController;
        _instanceController = instanceController;
        _instanceViewController = instanceViewController;
        _remoteSettings = remoteSettings;
        _syncCoSettings = syncCoSettings;
        _syncCiSettings = syncCiSettings;
        _timeProvider = timeProvider;
        _userProfileController = userProfileController;
        _jsEnvironmentBuilder = jsEnvironmentBuilder;
        _l10NProvider = l10NProvider;
        _filterCalculationService = filterCalculationService;
    }

    #endregion

    /// <inheritdoc />
    public void StartNextTask()
    {
        Logger.Info("Start next tasks");
        //Checks
        var syncCustomObject = _objectController.GetCustomObjectBy("mc_custom_sync");
        // Every check below logs and returns before any task is read, so a misconfigured sync
        // object turns the whole call into a no-op.
        if (syncCustomObject == null)
        {
            Logger.Error("No custom sync model");
            return;
        }
        // The same variable is reused for each field lookup; each FieldType test is followed by an
        // interface pattern match, so the declared type and the runtime interface must both agree.
        var statusCustomFieldBase = _fieldController.GetModel().GetCustomFieldBy(syncCustomObject.Id, "status");
        if (statusCustomFieldBase == null || statusCustomFieldBase.FieldType != CustomFieldType.Array)
        {
            Logger.Error("No custom sync 'status' field");
            return;
        }
        // The option ids of New, Error and Completed, found below, are what get matched against
        // task records and written back to them.
        if (statusCustomFieldBase is not ICustomFieldArray cfStatus || cfStatus.Options.Count == 0)
        {
            Logger.Error("Custom sync 'status' field has wrong type or empty options");
            return;
        }
        var newStatusOption = cfStatus.Options.FirstOrDefault(x => Equals(x.Name, NewStatusName));
        if (newStatusOption == null)
        {
            Logger.Error("Custom sync 'status' field has not '" + NewStatusName + "' option");
            return;
        }
        var errorStatusOption = cfStatus.Options.FirstOrDefault(x => Equals(x.Name, ErrorStatusName));
        if (errorStatusOption == null)
        {
            Logger.Error("Custom sync 'status' field has not '" + ErrorStatusName + "' option");
            return;
        }
        var completedStatusOption = cfStatus.Options.FirstOrDefault(x => Equals(x.Name, CompletedStatusName));
        if (completedStatusOption == null)
        {
            Logger.Error("Custom sync 'status' field has not '" + CompletedStatusName + "' option");
            return;
        }

        // statusCustomFieldBase now holds the 'user' field; this reference field's id locates each
        // task's user parameter in GetCurrentTasks.
        statusCustomFieldBase = _fieldController.GetModel().GetCustomFieldBy(syncCustomObject.Id, "user");
        if (statusCustomFieldBase == null || statusCustomFieldBase.FieldType != CustomFieldType.Reference)
        {
            Logger.Error("No custom sync 'user' field");
            return;
        }
        if (statusCustomFieldBase is not ICustomFieldReference cfUser)
        {
            Logger.Error("Custom sync 'user' field has wrong type");
            return;
        }
        // Only read here; its Id feeds both the portal query and the client-side user filter.
        var currentUser = _userProfileController.UserProfile;

        // obsolescence_time only filters candidates: a task past this time is skipped, not marked
        // as Error.
        statusCustomFieldBase = _fieldController.GetModel().GetCustomFieldBy(syncCustomObject.Id, "obsolescence_time");
        if (statusCustomFieldBase == null || statusCustomFieldBase.FieldType != CustomFieldType.DataTime)
        {
            Logger.Error("No custom sync 'obsolescence_time' field");
            return;
        }
        if (statusCustomFieldBase is not ICustomFieldDateTime cfObsolescenceTime)
        {
            Logger.Error("Custom sync 'obsolescence_time' field has wrong type");
            return;
        }

        // sync_started_at is written on every outcome, success or error, as the first value of the
        // update.
        statusCustomFieldBase = _fieldController.GetModel().GetCustomFieldBy(syncCustomObject.Id, "sync_started_at");
        if (statusCustomFieldBase == null || statusCustomFieldBase.FieldType != CustomFieldType.DataTime)
        {
            Logger.Error("No custom sync 'sync_started_at' field");
            return;
        }
        if (statusCustomFieldBase is not ICustomFieldDateTime cfStartedAt)
        {
            Logger.Error("Custom sync 'sync_started_at' field has wrong type");
            return;
        }

        // condition holds either a literal true/false or a script that IsConditionSuit evaluates
        // per task.
        statusCustomFieldBase = _fieldController.GetModel().GetCustomFieldBy(syncCustomObject.Id, "condition");
        if (statusCustomFieldBase == null || statusCustomFieldBase.FieldType != CustomFieldType.Text)
        {
            Logger.Error("No custom sync 'condition' field");
            return;
        }
        if (statusCustomFieldBase is not ICustomFieldText cfCondition)
        {
            Logger.Error("Custom sync 'condition' field has wrong type");
            return;
        }

        // error receives the failure message on the failure paths; the success path writes no
        // value to it.
        statusCustomFieldBase = _fieldController.GetModel().GetCustomFieldBy(syncCustomObject.Id, "error");
        if (statusCustomFieldBase == null || statusCustomFieldBase.FieldType != CustomFieldType.Text)
        {
            Logger.Error("No custom sync 'error' field");
            return;
        }
        if (statusCustomFieldBase is not ICustomFieldText cfError)
        {
            Logger.Error("Custom sync 'error' field has wrong type");
            return;
        }

        // scope holds JSON text that GetSyncScopes parses into a list of CSyncScope.
        statusCustomFieldBase = _fieldController.GetModel().GetCustomFieldBy(syncCustomObject.Id, "scope");
        if (statusCustomFieldBase == null || statusCustomFieldBase.FieldType != CustomFieldType.Text)
        {
            Logger.Error("No custom sync 'scope' field");
            return;
        }
        if (statusCustomFieldBase is not ICustomFieldText cfScope)
        {
            Logger.Error("Custom sync 'scope' field has wrong type");
            return;
        }

        // duration receives the elapsed seconds only on success.
        statusCustomFieldBase = _fieldController.GetModel().GetCustomFieldBy(syncCustomObject.Id, "duration");
        if (statusCustomFieldBase == null || statusCustomFieldBase.FieldType != CustomFieldType.Float)
        {
            Logger.Error("No custom sync 'duration' field");
            return;
        }
        if (statusCustomFieldBase is not ICustomFieldFloat cfDuration)
        {
            Logger.Error("Custom sync 'duration' field has wrong type");
            return;
        }

        //Continue sync scope for not completed task if any
        ContinueSyncScopeForUncompletedTask(syncCustomObject.Id, cfStartedAt, cfCondition, cfStatus, errorStatusOption, completedStatusOption, cfError, cfScope, cfDuration);

        //Get all tasks
        var portalCondition = BuildPortalCondition(currentUser.Id, newStatusOption.Id);

        // Portal tasks come first; the local store is consulted only when the portal yields none.
        var allTasks = GetTasks(syncCustomObject.Id, portalCondition);
        // An empty list ends the call here, after any resumed task has already been processed.
        if (allTasks == null || allTasks.Count == 0)
        {
            Logger.Debug("No custom sync tasks");
            return;
        }

        //Choose current tasks
        var currentTasks = GetCurrentTasks(cfStatus, newStatusOption, currentUser, cfUser, _timeProvider.CurrentTime, cfObsolescenceTime, allTasks);

        //Check and sync tasks
        foreach (var curTask in currentTasks)
        {
            // Each task is given the current time as its start, so its duration covers only its
            // own check and download; tasks are processed one after another.
            CheckTaskAndSyncScope(curTask, _timeProvider.CurrentTime, cfStartedAt, cfCondition, cfStatus, errorStatusOption, completedStatusOption, cfError, cfScope, cfDuration);
        }

        Logger.Info("Finish tasks");
    }

    /// <summary>
    /// Builds the server-side filter: New status, this user, and obsolescence time later than now.
    /// The time is written as date, 'T', time with milliseconds and the zzz offset, and the
    /// offset's colon is then dropped, so +03:00 becomes +0300. Because zzz comes last,
    /// LastIndexOf(':') finds the offset colon, not one inside the time.
    /// </summary>
    private string BuildPortalCondition(int userId, string newStatusId)
    {
        var portalCondition =
            $"`user`={userId} AND " +
            $"`status`={newStatusId} AND " +
            $"`obsolescence_time`>" +
            $"'{_timeProvider.CurrentTime:yyyy-MM-dd}T{_timeProvider.CurrentTime:HH:mm:ss.fffzzz}'";

        //Remove ":" in TimeZone
        var colonPosition = portalCondition.LastIndexOf(':');
        if (colonPosition != -1)
        {
            portalCondition = portalCondition.Remove(colonPosition, 1);
        }

        return portalCondition;
    }

    /// <summary>
    /// Returns portal results when there are any, otherwise the local instances of the object; no
    /// condition is passed on the local path, which is one reason GetCurrentTasks reapplies the
    /// status, user and time rules.
    /// </summary>
    private IList<CustomInstance> GetTasks(int coId, string condition)
    {
        Logger.Debug("Perform get tasks for custom sync");
        var result = GetNewPortalTasks(coId, condition);
        return result.Count > 0
            ? result
            : GetLocalTasks(coId);
    }

    /// <summary>
    /// Chooses between two fetch paths through NeedUseOldSyncMechanism. The V2 path sends the
    /// condition to the server in one request. The older path ignores the condition: it refreshes
    /// every list view of the object, brings stale instances up to date, and returns the instances
    /// referenced by the views, leaving the filtering to GetCurrentTasks.
    /// </summary>
    private IList<CustomInstance> GetNewPortalTasks(int coId, string condition)
    {
        if (!NeedUseOldSyncMechanism())
        {
            // FakeId and RequestDirection.Down are fixed arguments here; only the condition
            // narrows the result.
            var result = _instanceController.GetUpdateInstancesByDateV2(coId, FakeId, RequestDirection.Down, condition);
            return result.Result;
        }
        var views = _viewController.GetEntriesBy(coId)
            .Where(x => Equals(x.ViewType, CustomViewType.List));
        // Views are handled one at a time: each is synced from the server with the packet limit,
        // read back locally, and its instances compared against stored copies.
        foreach (var view in views)
        {
            _instanceViewController.SyncInstanceViewFromServerByOffsetSync(coId, view.Id, null, null, RecordsLimit);
            // A view that reads back as null is skipped, so its instances are not refreshed here.
            var custInstView = _instanceViewController.GetInstanceView(coId, view.Id, null, null);
            if (custInstView != null)
            {
                SyncInstancesFromIfNeed(coId, custInstView);
            }
        }
        // An empty id list returns an empty list without asking the controller for instances.
        var customInstancesIds = _instanceViewController.GetInstancesFromViews(coId);
        return customInstancesIds.Count > 0
            ? _instanceController.GetSpecifiedInstances(customInstancesIds, coId)
            : new List<CustomInstance>();
    }

    /// <summary>
    /// Runs one task through three gates in order (condition, scope, download) and stops at the
    /// first that fails, writing Error plus a message. Only when all three pass does it write
    /// Completed and the duration. startedAtDate is written to sync_started_at in every outcome and
    /// is the base of the duration, which is why a resumed task passes its stored original start.
    /// </summary>
    private void CheckTaskAndSyncScope(CustomInstance curTask, DateTime startedAtDate,
        ICustomFieldDateTime cfStartedAt, ICustomFieldText cfCondition, ICustomFieldArray cfStatus,
        CustomFieldArrayItem errorStatusOption, CustomFieldArrayItem completedStatusOption, ICustomFieldText cfError,
        ICustomFieldText cfScope, ICustomFieldFloat cfDuration)
    {
        // This list is shared by every outcome, so sync_started_at is the first value written to
        // the task whichever way it ends.
        var dynParams = new List<CustomFieldValueHolder>
        {
            new CustomFieldValueHolder
            {
                DynParamId = cfStartedAt.Id,
                FieldAlias = cfStartedAt.Alias,
                FieldType = CustomFieldType.DataTime,
                FieldValue = startedAtDate.ToZenralixFormatString(),
                FieldVisibleValue = startedAtDate.ToZenralixFormatString()
            }
        };

        //Check condition
        var isConditionSuit = IsConditionSuit(cfCondition.Id, curTask, out var processErrorMessage);
        if (!isConditionSuit)
        {
            // A script error message gets a localized prefix; a plain false result yields the
            // "canceled by condition" text instead.
            processErrorMessage = !string.IsNullOrEmpty(processErrorMessage)
                ? _l10NProvider.GetStringFor("condition_calculation_error", "Condition calculation error:") + " " + processErrorMessage
                : _l10NProvider.GetStringFor("sync_canceled_by_condition", "Sync canceled by Condition");
            SetErrorAndUpdate(dynParams, cfStatus, errorStatusOption, cfError, processErrorMessage, curTask);
            return;
        }

        //Check scope
        var scope = GetSyncScopes(cfScope.Id, curTask);
        if (!IsScopeCorrect(scope))
        {
            // A null scope means the JSON failed to parse; a non-null scope that fails the check
            // can only be over the limit, e.g. "Over limit for sync. Limit is 1000 records." with
            // the default limit.
            processErrorMessage = scope == null
                ? _l10NProvider.GetStringFor("wrong_scope_for_sync", "Wrong scope for sync.")
                : string.Format(_l10NProvider.GetStringFor("over_limit_for_sync", "Over limit for sync. Limit is {0} records."), CustomSyncRecordsLimit);
            SetErrorAndUpdate(dynParams, cfStatus, errorStatusOption, cfError, processErrorMessage, curTask);
            return;
        }

        //Sync scope
        var syncResult = SyncInstancesFromScope(scope, curTask.Id, out processErrorMessage);
        // On download failure the message is the operation result's own ErrorMessage, passed
        // through unchanged.
        if (!syncResult)
        {
            SetErrorAndUpdate(dynParams, cfStatus, errorStatusOption, cfError, processErrorMessage, curTask);
            return;
        }

        //Set values
        dynParams.Add(new CustomFieldValueHolder
        {
            DynParamId = cfStatus.Id,
            FieldAlias = cfStatus.Alias,
            FieldType = CustomFieldType.Array,
            FieldValue = completedStatusOption.Id ?? "",
            FieldVisibleValue = completedStatusOption.Name
        });

        // Elapsed seconds with fractions kept: a start at 10:00:00.0 and a current time of
        // 10:00:42.5 give 42.5. For a resumed task this span includes the interruption.
        var syncDuration = (_timeProvider.CurrentTime - startedAtDate).TotalSeconds;
        dynParams.Add(new CustomFieldValueHolder
        {
            DynParamId = cfDuration.Id,
            FieldAlias = cfDuration.Alias,
            FieldType = CustomFieldType.Float,
            FieldValue = syncDuration.ToDoubleString(),
            FieldVisibleValue = syncDuration.ToDoubleString()
        });

        // Status, start time and duration go out in one write, followed by a sync request for the
        // task record.
        SetValuesAndUpdate(dynParams, curTask);
    }

    /// <summary>
    /// Compares each instance listed in a view with its locally stored copy and collects the ids
    /// that are missing locally or whose stored Time is older than the view's LastUpdateTime; all
    /// such ids are then synced in a single request for the object. instancesIds is cleared and
    /// refilled per group, so each local lookup covers one group only.
    /// </summary>
    private void SyncInstancesFromIfNeed(int coId, CustomInstanceView instView)
    {
        var instancesIds = new List<int>();
        var idsForSync = new List<int>();
        instView.ListGroups.ToList().ForEach(ciGroup =>
        {
            instancesIds.Clear();
            instancesIds.AddRange(ciGroup.ListCustomInstance.Select(x => x.Id).ToList());
            var fullInstances = _instanceController.GetModel().GetSpecifiedLocalInstances(instancesIds, coId);

            ciGroup.ListCustomInstance.ToList().ForEach(instance =>
            {
                // Stored copies are matched by their CiId against the view entry's Id.
                var fullInstance = fullInstances.FirstOrDefault(x => x.CiId == instance.Id);
                if (fullInstance == null || fullInstance.Time < instance.LastUpdateTime)
                {
                    idsForSync.Add(instance.Id);
                }
            });
        });
        // Nothing is sent when every listed instance is current.
        if (idsForSync.Count > 0)
        {
            var dic = new Dictionary<int, IList<int>>
            {
                { coId, idsForSync }
            };
            // The return value of this sync is not checked.
            _instanceController.SyncInstancesForV2Sync(dic, RecordsLimit);
        }
    }

    /// <summary>
    /// Reads the last decimal digit of the CoSync remote setting. A digit of 1 selects V2, and 2
    /// selects V2 only when CoMetaCache is on. Any other digit, an empty value, or text that fails
    /// to convert selects the old mechanism. For example, "21" gives 1 and V2, while "-1" gives -1
    /// and the old path.
    /// </summary>
    private bool NeedUseOldSyncMechanism()
    {
        var ini = _remoteSettings.GetRemoteSettings();
        if (!string.IsNullOrEmpty(ini.CoSync))
        {
            try
            {
                // Convert.ToInt32 throws on non-numeric or out-of-range text; the catch logs it
                // and execution falls through to the old path.
                var localSettingsValue = Convert.ToInt32(ini.CoSync) % 10;
                switch (localSettingsValue)
                {
                    case 1:
                        return false;
                    case 2:
                        return !_syncCoSettings.CoMetaCache;
                }
            }
            catch (Exception e)
            {
                Logger.Error(
                    $"Wrong co_sync setting '{ini.CoSync}' " +
                    $"throw {e.Message} {e.StackTrace}", e);
            }
        }
        return true;
    }

    /// <summary>
    /// Used only when the portal path returns no tasks; every result still goes through
    /// GetCurrentTasks.
    /// </summary>
    private IList<CustomInstance> GetLocalTasks(int coId)
    {
        return _instanceController.GetModel().GetLocalInstancesBy(coId);
    }

    /// <summary>
    /// Client-side filter over whatever GetTasks returned, ordered by ascending Id so the lowest id
    /// runs first. A task is kept when its status value equals the New option id, its user
    /// parameter's DefaultValue.Id equals the current user's id, and its obsolescence time is
    /// absent, empty or later than startedAtDate.
    /// </summary>
    private IList<CustomInstance> GetCurrentTasks(ICustomFieldArray cfStatus, CustomFieldArrayItem newStatusOption, IUserProfileModelReadOnly currentUser, ICustomFieldReference cfUser,
        DateTime startedAtDate, ICustomFieldDateTime cfObsolescenceTime, IList<CustomInstance> allTasks)
    {
        return allTasks.OrderBy(x => x.Id)
            .Where(ci =>
            {
                //with new status
                var statusCustomDynamicParam = ci.DynamicParams.FirstOrDefault(x => x.Id == cfStatus.Id);
                if (statusCustomDynamicParam == null ||
                    string.IsNullOrEmpty(statusCustomDynamicParam.Value) ||
                    statusCustomDynamicParam.Value != newStatusOption.Id)
                {
                    return false;
                }
                //with user field
                var userCustomDynamicParam = ci.DynamicParams.FirstOrDefault(x => x.Id == cfUser.Id);
                // A missing user parameter or default value yields null, which never equals the
                // current user's id.
                if (!Equals(userCustomDynamicParam?.DefaultValue?.Id, currentUser.Id))
                {
                    return false;
                }
                //not obsolete yet
                var obsolescenceTimeCustomDynamicParam = ci.DynamicParams.FirstOrDefault(x => x.Id == cfObsolescenceTime.Id);
                // A missing or empty obsolescence value counts as never obsolete; the comparison
                // is strict, so a time equal to startedAtDate drops the task.
                return obsolescenceTimeCustomDynamicParam == null ||
                       string.IsNullOrEmpty(obsolescenceTimeCustomDynamicParam.Value) ||
                       obsolescenceTimeCustomDynamicParam.Value.ToDateTime() > startedAtDate;
            })
            .ToList();
    }

    /// <summary>
    /// A missing condition parameter counts as "true". Empty text, "true" and "false" (any case)
    /// are answered without building a script environment. Anything else runs as a script in a
    /// fresh environment bound to the task's object and fields, and errorMsg carries any script
    /// error.
    /// </summary>
    private bool IsConditionSuit(int conditionId, CustomInstance curTask, out string errorMsg)
    {
        errorMsg = null;
        var conditionValue = curTask.DynamicParams.FirstOrDefault(x => x.Id == conditionId)?.Value ?? "true";
        if (string.IsNullOrEmpty(conditionValue) || Equals(conditionValue.ToLower(), "true"))
        {
            return true;
        }
        if (Equals(conditionValue.ToLower(), "false"))
        {
            return false;
        }
        // Built per task and disposed right after the script runs, so no script state carries over
        // between tasks.
        var jsEnv = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(curTask.CoId));
        jsEnv.SetInstance(curTask.CoId, curTask.Id, 0, 0, GetJsFields(curTask));
        var result = CalculateScript(conditionValue, jsEnv, out errorMsg);
        jsEnv.Dispose();
        return result;
    }

    /// <summary>
    /// Maps each dynamic parameter of the instance to script field data, looking up its field
    /// definition for type, subtype and multiselect. visibleValue is the raw value. A parameter
    /// with no definition gets type None and a null subtype. attachments lists the file names of
    /// this field's non-file-field attachments, and is null when the instance has no attachment
    /// list.
    /// </summary>
    private IJsFieldData[] GetJsFields(CustomInstance instance)
    {
        return instance.DynamicParams.Select(dynamicParam => new
        {
            dynamicParam,
            field = _fieldController.GetModel().GetCustomFieldBy(instance.CoId, dynamicParam.Id)
        }).Select(a =>
            new JsFieldData
            {
                id = a.dynamicParam.Id,
                alias = a.dynamicParam.Alias,
                value = a.dynamicParam.Value,
                visibleValue = a.dynamicParam.Value,
                coId = instance.CoId,
                type = a.field?.FieldType ?? CustomFieldType.None,
                subType = CalculateSubType(a.field),
                multiselect = (a.field as ICustomFieldArray)?.Multiselect ?? false,
                attachments = instance.Attachments?
                    .Where(x => x.FieldId == a.dynamicParam.Id && !x.IsFileField)
                    .Select(x => x.FileName).ToArray()
            }).Cast<IJsFieldData>()
            .ToArray();
    }

    /// <summary>
    /// Returns the subtype for array, integer and float fields and the display type for boolean
    /// fields; a null field, any other type, or a field whose runtime interface does not match its
    /// FieldType gives null.
    /// </summary>
    private static object CalculateSubType(ICustomField field)
    {
        switch (field?.FieldType)
        {
            case CustomFieldType.Array:
                return (field as ICustomFieldArray)?.SubType;
            case CustomFieldType.Integer:
                return (field as ICustomFieldInteger)?.SubType;
            case CustomFieldType.Float:
                return (field as ICustomFieldFloat)?.SubType;
            case CustomFieldType.Boolean:
                return (field as ICustomFieldBoolean)?.DisplayType;
        }
        return null;
    }

    /// <summary>
    /// The literal checks repeat those in IsConditionSuit, so direct calls with such text also skip
    /// execution. The completion value goes through Convert.ToBoolean: null gives false, while a
    /// value that cannot convert throws and is caught, returning false with the exception text as
    /// errorMsg.
    /// </summary>
    private bool CalculateScript(string script, IJsEnvironment js, out string errorMsg)
    {
        errorMsg = null;
        try
        {
            if (string.IsNullOrEmpty(script) || script.ToLower().Equals("true"))
            {
                return true;
            }

            if (script.ToLower().Equals("false"))
            {
                return false;
            }

            // An errorMsg set by Execute is kept when the completion value then converts without
            // throwing.
            js.Execute(script, out errorMsg);

            return Convert.ToBoolean(js.GetCompletionValue());
        }
        catch (Exception e)
        {
            // Message plus stack trace becomes the text that CheckTaskAndSyncScope prefixes and
            // stores in the task's error field.
            errorMsg = e.Message + " " + e.StackTrace;
            Logger.Error("Script = " + script + " throw " + errorMsg, e);
        }

        return false;
    }

    /// <summary>
    /// Parses the task's scope text as a JSON array of CSyncScope. A missing parameter or null
    /// value parses as "[]", an empty list that passes the limit check. Malformed JSON is logged
    /// and returns null, which CheckTaskAndSyncScope reports as a wrong scope.
    /// </summary>
    private IList<CSyncScope> GetSyncScopes(int scopeId, CustomInstance curTask)
    {
        var curScopeDynamicParam = curTask.DynamicParams.FirstOrDefault(x => x.Id == scopeId);
        try
        {
            return JsonConvert.DeserializeObject<List<CSyncScope>>(curScopeDynamicParam?.Value ?? "[]");
        }
        catch (Exception e)
        {
            Logger.Error("Scope error: " + e.Message + " " + e.StackTrace, e);
            return null;
        }
    }

    /// <summary>
    /// Sums Ids across all scope items, duplicates included: items of 600 and 500 ids total 1100
    /// and fail a limit of 1000, while exactly 1000 passes.
    /// </summary>
    private bool IsScopeCorrect(IList<CSyncScope> scope)
    {
        return scope != null && scope.Sum(item => item.Ids.Count) <= CustomSyncRecordsLimit;
    }

    /// <summary>
    /// Builds one map from object id to the set of instance ids to download, from two sources: hash
    /// entries whose local copy is missing or older than the hash time, and scope ids not found in
    /// storage at all. The sets merge ids named by both sources. One V2 sync request carries the
    /// whole map, and on success a background task per object recalculates view filters for its
    /// synced ids. The task id and start second are stored before any work and cleared afterwards,
    /// so a run that throws midway leaves them set for ContinueSyncScopeForUncompletedTask.
    /// </summary>
    private bool SyncInstancesFromScope(IList<CSyncScope> scope, int taskId, out string errorMsg)
    {
        var resultStatus = new ResourceOperationResult(FakeId, ResourceAccess.Allow, "");

        // Must run before NotCompletedCustomTaskId is overwritten below: GetScopeHashes reuses
        // saved hashes only while that id still holds the interrupted task from a previous run.
        var hashes = GetScopeHashes(scope);

        _syncCiSettings.NotCompletedCustomTaskId = taskId;
        // Stored as whole seconds: 12,345,678,901 ticks become 1,234 seconds and are restored as
        // 12,340,000,000 ticks, so the fraction of a second is lost on resume.
        _syncCiSettings.NotCompletedCustomTaskStartDate = _timeProvider.CurrentTime.Ticks / TimeSpan.TicksPerSecond;

        var allInstancesIdsMap = new Dictionary<int, HashSet<int>>();
        foreach (var hash in hashes)
        {
            // Each hash id costs one local lookup; ids whose stored instance is at least as new as
            // the hash time are dropped.
            var ids = hash.Ids
                .Select(item => new
                {
                    item,
                    instance = _instanceController.GetInstanceBy(hash.CoId, item.Id)
                })
                .Where(a => a.instance == null || a.instance.Time < a.item.Time)
                .Select(a => a.item.Id)
                .ToList();

            // Objects with nothing stale get no map entry from this loop.
            if (ids.Count == 0)
            {
                continue;
            }

            if (!allInstancesIdsMap.ContainsKey(hash.CoId))
            {
                allInstancesIdsMap[hash.CoId] = new HashSet<int>();
            }

            foreach (var id in ids)
            {
                allInstancesIdsMap[hash.CoId].Add(id);
            }
        }

        // This pass checks only presence in storage, not time, so a stored instance is never added
        // here even if stale; staleness is covered by the hash pass above.
        foreach (var scopeItem in scope)
        {
            var currentScopeInstancesIds = new List<int>(scopeItem.Ids);
            // A lookup failure is logged inside GetStoredInstancesSafe and counts as nothing
            // stored, so every id of that item is queued.
            var instancesAlreadyStored = GetStoredInstancesIdsFrom(scopeItem);

            var notStoredIds = currentScopeInstancesIds.Where(id => !instancesAlreadyStored.Contains(id)).ToList();
            if (notStoredIds.Count == 0)
            {
                continue;
            }
            if (!allInstancesIdsMap.ContainsKey(scopeItem.CoId))
            {
                allInstancesIdsMap[scopeItem.CoId] = new HashSet<int>();
            }

            foreach (var id in notStoredIds)
            {
                allInstancesIdsMap[scopeItem.CoId].Add(id);
            }
        }

        // Sets become lists because the sync call takes IList values.
        var idsToSyncMap = new Dictionary<int, IList<int>>();
        foreach (var entry in allInstancesIdsMap)
        {
            idsToSyncMap[entry.Key] = entry.Value.ToList();
        }

        // With an empty map no request is sent and the result keeps its initial Allow status, so
        // the task completes.
        if (idsToSyncMap.Count > 0)
        {
            var syncResult = _instanceController.SyncInstancesForV2Sync(idsToSyncMap, RecordsLimit);
            if (syncResult.Status == ResourceAccess.Allow)
            {
                foreach (var entry in idsToSyncMap)
                {
                    // coId and idsList are copied into locals per entry so each background task
                    // captures its own values; these tasks are not awaited and their failures are
                    // not observed here.
                    var coId = entry.Key;
                    var idsList = entry.Value.ToList();

                    // Fire and forget - no await
                    _ = System.Threading.Tasks.Task.Factory.StartNew(() => _filterCalculationService.UpdateInstanceViewsBy(coId, idsList));
                }
            }

            // Any status other than Allow replaces the initial result, so the task fails with that
            // result's message.
            if (syncResult.Status != ResourceAccess.Allow)
            {
                resultStatus = syncResult;
            }
        }

        // Cleared on success and failure alike; the saved hashes stay in settings but
        // GetScopeHashes ignores them while the id is FakeId.
        _syncCiSettings.NotCompletedCustomTaskId = FakeId;
        errorMsg = resultStatus.ErrorMessage;

        return resultStatus.Status == ResourceAccess.Allow;
    }

    /// <summary>
    /// Reuses the hashes saved by an earlier interrupted run when an unfinished task id above zero
    /// is recorded and saved hashes exist; otherwise the instance controller computes them for this
    /// scope. Either way the result is saved back as JSON, so a later resume sees the same set.
    /// </summary>
    private IList<CSyncScopeFull> GetScopeHashes(IList<CSyncScope> scope)
    {
        var result = _syncCiSettings.NotCompletedCustomTaskId > 0 && !string.IsNullOrEmpty(_syncCiSettings.NotCompletedCustomTaskHashes)
            ? JsonConvert.DeserializeObject<IList<CSyncScopeFull>>(_syncCiSettings.NotCompletedCustomTaskHashes)
            : _instanceController.GetInstancesHashes(scope);

        _syncCiSettings.NotCompletedCustomTaskHashes = JsonConvert.SerializeObject(result);

        return result;
    }

    /// <summary>
    /// Collects the ids of the item's instances that the controller returns as stored; repeats
    /// collapse in the set.
    /// </summary>
    private HashSet<int> GetStoredInstancesIdsFrom(CSyncScope scopeItem)
    {
        var localInstances = GetStoredInstancesSafe(scopeItem.CoId, scopeItem.Ids);
        var storedInstancesIds = new HashSet<int>();
        foreach (var instance in localInstances)
        {
            storedInstancesIds.Add(instance.Id);
        }
        return storedInstancesIds;
    }

    /// <summary>
    /// Any exception from the lookup is logged and becomes an empty list.
    /// </summary>
    private IList<CustomInstance> GetStoredInstancesSafe(int coId, IList<int> ids)
    {
        try
        {
            return _instanceController.GetSpecifiedInstances(ids, coId); // Get stored if exist
        }
        catch (Exception ex)
        {
            Logger.Error($"Error getting stored instances for coId {coId}: {ex.Message}", ex);
            return new List<CustomInstance>();
        }
    }

    /// <summary>
    /// Appends Error status and the message to the caller's holders, which already carry
    /// sync_started_at, then writes them together; the caller's list gains two entries.
    /// </summary>
    private void SetErrorAndUpdate(IList<CustomFieldValueHolder> holders, ICustomFieldArray cfStatus,
        CustomFieldArrayItem errorStatusOption, ICustomFieldText cfError, string errorMsg, CustomInstance curTask)
    {
        holders.Add(new CustomFieldValueHolder
        {
            DynParamId = cfStatus.Id,
            FieldAlias = cfStatus.Alias,
            FieldType = CustomFieldType.Array,
            FieldValue = errorStatusOption.Id ?? "",
            FieldVisibleValue = errorStatusOption.Name
        });
        holders.Add(new CustomFieldValueHolder
        {
            DynParamId = cfError.Id,
            FieldAlias = cfError.Alias,
            FieldType = CustomFieldType.Text,
            FieldValue = errorMsg,
            FieldVisibleValue = errorMsg
        });
        SetValuesAndUpdate(holders, curTask);
    }

    /// <summary>
    /// Writes the values, then requests a sync of the task record with two fixed zero arguments;
    /// neither call's result is checked.
    /// </summary>
    private void SetValuesAndUpdate(IList<CustomFieldValueHolder> holders, CustomInstance curTask)
    {
        _instanceController.SetCustomFieldsValues(curTask.CoId, curTask.Id, holders);
        _instanceController.UpdateInstanceSync(curTask.Id, curTask.CoId, 0, 0);
    }

    /// <summary>
    /// Resumes a task left behind by a run that stopped inside SyncInstancesFromScope. It reruns
    /// the full check with the task's stored start time, without checking its status, user or
    /// obsolescence, so the condition and scope are evaluated again before any download.
    /// </summary>
    private void ContinueSyncScopeForUncompletedTask(int coId, ICustomFieldDateTime cfStartedAt,
        ICustomFieldText cfCondition, ICustomFieldArray cfStatus, CustomFieldArrayItem errorStatusOption,
        CustomFieldArrayItem completedStatusOption, ICustomFieldText cfError, ICustomFieldText cfScope,
        ICustomFieldFloat cfDuration)
    {
        // A negative id, such as FakeId, means there is nothing to resume.
        if (_syncCiSettings.NotCompletedCustomTaskId < 0)
        {
            return;
        }
        var uncompletedTask = _instanceController.GetInstanceBy(coId, _syncCiSettings.NotCompletedCustomTaskId);
        if (uncompletedTask == null)
        {
            // A stored id whose instance is not found is cleared, so the next call does not look
            // for it again.
            _syncCiSettings.NotCompletedCustomTaskId = FakeId;
            return;
        }

        Logger.Debug($"Continue sync scope for not completed task: {_syncCiSettings.NotCompletedCustomTaskId}");

        // Rebuilds the start from the stored seconds; the resulting DateTime has unspecified kind
        // and no sub-second part.
        var taskStartDate = new DateTime(_syncCiSettings.NotCompletedCustomTaskStartDate * TimeSpan.TicksPerSecond);
        CheckTaskAndSyncScope(uncompletedTask, taskStartDate,
            cfStartedAt, cfCondition, cfStatus, errorStatusOption, completedStatusOption,
            cfError, cfScope, cfDuration);
    }
}
