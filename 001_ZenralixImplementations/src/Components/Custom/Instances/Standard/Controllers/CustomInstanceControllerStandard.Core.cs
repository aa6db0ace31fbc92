using System.Collections.Concurrent;
using System.Globalization;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Controllers;

/// <summary>
/// The core part of the record controller: its dependencies, server commands and events. The
/// other parts hold the record operations.
/// </summary>
public partial class CustomInstanceControllerStandard
{
    private const string HttpParams = "params";
    private const string HttpCommandInstancesUpdates = "custom_instances/updates";
    private const string HttpCommandGetUpdateInstances = "custom_instances/by_date";
    private const string HttpCommandGetDeletedInstances = "custom_instances/check_deleted";
    private const string HttpCommandGetDeletedInstancesV2 = "custom_instances/deleted";
    private const string HttpCommandSyncInstances = "custom_instances/show";
    private const string HttpCommandInstancesHashes = "custom_instances/hashes";
    private const string HttpCommandInstancesArchives = "custom_instances/archives";
    private const string HttpCommandInstanceCreate = "custom_instances/create";
    private const string HttpCommandInstanceUpdate = "custom_instances/update";
    private const string HttpCommandInstanceDelete = "custom_instances/delete";
    private const string HttpCommandInstanceAction = "custom_instances/action";
    private const string HttpCommandGlobalInstanceAction = "custom_instances/global_action";
    private const string HttpCommandInstanceFieldsAutocomplete = "custom_instances/fields/autocomplete";
    private const string HttpCommandInstanceFieldsGetRtl = "custom_instances/fields/rtl";
    private const string HttpCommandInstanceFieldsReference = "custom_instances/fields/reference";
    private const string HttpCommandInstanceFieldsJournal = "custom_instances/fields/journal";
    private const string HttpCommandFind = "custom_instances/find";
    private const string HttpCommandInstanceCreateAttachments = "custom_instances/attachments/create";
    private const string HttpCommandInstanceDuplicateAttachments = "custom_instances/attachments/duplicate";
    private const string HttpCommandInstanceLinkAttachments = "custom_instances/attachments/link";
    private const string HttpCommandInstanceDeleteAttachments = "custom_instances/attachments/delete";
    private const string HttpCommandInstanceCreateComments = "custom_instances/comments/create";

    private const int SyncInstancesLimit = 100;
    private const int RequestDeletedInstancesLimit = 500;
    private const string DefaultErrorMessage = "The server could not complete the operation";
    private const string DefaultOfflineErrorMessage = "No connection to the server";
    // Saved once records have come from the server; until then local lists count as not loaded.
    private const string SyncInstancesFlag = "instances_sync";

    // Preset fields a new record gets; a stored record only gets its update marks refreshed.
    private static readonly string[] PredefinedFieldsOfNewRecord =
    {
        Consts.LatitudeCo2Alias, Consts.LongitudeCo2Alias, Consts.CreatedAtAlias, Consts.CreatedByAlias,
        Consts.UpdatedAtAlias, Consts.UpdatedByAlias
    };
    private static readonly string[] PredefinedFieldsOfRecord = { Consts.UpdatedAtAlias, Consts.UpdatedByAlias };

    // Local states whose changes are not on the server yet; a server copy does not overwrite them.
    private static readonly CustomInstanceStatuses[] LocalChangeStatuses =
    {
        CustomInstanceStatuses.Editing, CustomInstanceStatuses.Updating, CustomInstanceStatuses.Deleting
    };

    private readonly ICustomInstanceModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;
    private readonly ICustomFieldController _customFieldController;
    private readonly ICustomFieldAuditController _customFieldAuditController;
    private readonly ICustomInstanceViewController _customInstanceViewController;
    private readonly ICustomObjectController _customObjectController;
    private readonly IFileTransmissionManager _fileTransmissionManager;
    private readonly ILocationProvider _locationProvider;
    private readonly IRemoteSettingsController _remoteSettingsController;
    private readonly IServerTimeProviderReadOnly _serverTimeProvider;
    private readonly IStorageManager _storageManager;
    private readonly IUserProfileController _userProfileController;

    // Request parameters kept under the reply id until the reply is handled.
    private readonly ConcurrentDictionary<int, object> _replyParams = new();
    private NetOperation _statusesNetOperation;
    private CustomInstance _lastSubmittedInstance;
    private bool _isInstancesSync;

    public CustomInstanceControllerStandard(ICustomInstanceModel model, INetManager netManager,
        IRequestParamsData requestParamsData, IParserFactory requestParserBuilder,
        ICustomFieldController customFieldController, ICustomFieldAuditController customFieldAuditController,
        ICustomInstanceViewController customInstanceViewController, ICustomObjectController customObjectController,
        IFileTransmissionManager fileTransmissionManager, ILocationProvider locationProvider,
        IRemoteSettingsController remoteSettingsController, IServerTimeProviderReadOnly serverTimeProvider,
        IStorageManager storageManager, IUserProfileController userProfileController)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
        _customFieldController = customFieldController;
        _customFieldAuditController = customFieldAuditController;
        _customInstanceViewController = customInstanceViewController;
        _customObjectController = customObjectController;
        _fileTransmissionManager = fileTransmissionManager;
        _locationProvider = locationProvider;
        _remoteSettingsController = remoteSettingsController;
        _serverTimeProvider = serverTimeProvider;
        _storageManager = storageManager;
        _userProfileController = userProfileController;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public ICustomInstanceModelReadOnly GetModel() => _model;

    #region Records from the server

    public void SyncInstancesFor(IList<int> ids, int coId, int limit)
    {
        Task.Run(() => SyncInstancesForSync(ids, coId, limit));
    }

    /// <summary>
    /// Fetches the records in pages of at most limit ids and stores them. Local ids (negative) are
    /// not on the server and are left out. The first failed page ends the call with its result.
    /// </summary>
    public ResourceOperationResult SyncInstancesForSync(IList<int> ids, int coId, int limit = 0)
    {
        var result = new ResourceOperationResult(-1, ResourceAccess.Success);
        var serverIds = (ids ?? new List<int>()).Where(x => x > 0).Distinct().ToList();
        foreach (var page in serverIds.Chunk(limit > 0 ? limit : SyncInstancesLimit))
        {
            var requestData = new SyncInstance { CoId = coId, Ids = page.ToList() };
            result = PerformSync(HttpCommandSyncInstances, requestData,
                reply => FinishedOperationBase(reply, ProcessingOfResponseSyncOk, null));
            if (result.Status != ResourceAccess.Success)
                return result;
        }

        return result;
    }

    /// <summary>
    /// The server shows the records of one object per request, so each object is fetched in turn.
    /// </summary>
    public ResourceOperationResult SyncInstancesForV2Sync(IDictionary<int, IList<int>> coIdToInstanceIds, int limit)
    {
        var result = new ResourceOperationResult(-1, ResourceAccess.Success);
        foreach (var pair in coIdToInstanceIds ?? new Dictionary<int, IList<int>>())
        {
            result = SyncInstancesForSync(pair.Value, pair.Key, limit);
            if (result.Status != ResourceAccess.Success)
                return result;
        }

        return result;
    }

    private int ProcessingOfResponseSyncOk(IReply reply)
    {
        var coId = (_replyParams.TryGetValue(reply.Id, out var requestData) ? requestData as SyncInstance : null)?.CoId ?? -1;
        var instances = reply.GetParsData<List<CustomInstanceStandard>>() ?? new List<CustomInstanceStandard>();
        SaveSyncInstancesFlag();
        SetLocalInstances(coId, instances.Cast<CustomInstance>().ToList(), CustomInstanceStatuses.Sync);
        return reply.Id;
    }

    /// <summary>
    /// The server answers one page in the form {count, records}, the same as the V2 request.
    /// </summary>
    public IList<CustomInstance> GetUpdateInstancesByDate(int coId, long time = 0,
        RequestDirection direction = RequestDirection.Up, string conditions = null)
    {
        return GetUpdateInstancesByDateV2(coId, time, direction, conditions).Result ?? new List<CustomInstance>();
    }

    public ResourceOperationResult<IList<CustomInstance>> GetUpdateInstancesByDateV2(int coId, long time = 0,
        RequestDirection direction = RequestDirection.Up, string conditions = null)
    {
        var requestData = new GetUpdateInstances
        {
            CoId = coId, Time = time, Direction = direction.GetDescription(), Conditions = conditions
        };
        return PerformSync(HttpCommandGetUpdateInstances, requestData, FinishedOperationGetUpdateInstancesV2);
    }

    public IList<int> GetDeletedInstances(int coId, IList<int> ids)
    {
        var requestData = new GetDeletedInstances { CoId = coId, Instances = ids ?? new List<int>() };
        return PerformSync(HttpCommandGetDeletedInstances, requestData, FinishedOperationGetDeletedInstances);
    }

    /// <summary>
    /// One page of RequestDeletedInstancesLimit ids; when the server has more, the views of the
    /// object are marked unreliable. The result is null when the request failed.
    /// </summary>
    public ResourceOperationResult<IList<int>> GetDeletedInstancesByDateV2(int coId, long time = 0,
        RequestDirection direction = RequestDirection.Up)
    {
        var result = GetDeletedInstancesByDateV2(coId, time, direction, 0);
        _replyParams.TryRemove((int)result.Id, out _);
        var ids = result.Status == ResourceAccess.Success ? result.Result?.Records?.ToList() ?? new List<int>() : null;
        return new ResourceOperationResult<IList<int>>(result.Id, result.Status, result.ErrorMessage, ids);
    }

    public IList<string> GetInstancesArchives(int coId, long time, RequestSyncType syncType)
    {
        var requestData = new GetInstancesArchives { CoId = coId, Time = time, SyncType = syncType.GetDescription() };
        return FinishedOperationGetInstancesArchives(PerformSync(HttpCommandInstancesArchives, requestData));
    }

    public IList<CSyncScopeFull> GetInstancesHashes(IList<CSyncScope> ids)
    {
        return FinishedOperationHashes(PerformSync(HttpCommandInstancesHashes, new GetHashes { Data = ids }));
    }

    public ResourceOperationResult<IList<CustomInstancesUpdate>> GetInstancesUpdates()
    {
        return FinishedOperationGetInstancesUpdates(PerformSync(HttpCommandInstancesUpdates, null));
    }

    public void SetInstancesUpdate(int coId, long time, int count,
        CustomInstancesUpdateStatuses status = CustomInstancesUpdateStatuses.Synced)
    {
        _model.SetInstancesUpdate(new CustomInstancesUpdateStandard(coId, time, count, status));
    }

    public IList<CustomInstance> Find(int coId, IDictionary<string, object> searchParams, bool locally = false)
    {
        searchParams ??= new Dictionary<string, object>();
        return locally ? _model.FindLocally(coId, searchParams) : RequestFindOnServer(coId, searchParams);
    }

    /// <summary>
    /// Stores records that came from the server. A stored record with changes not yet sent keeps
    /// them; otherwise the server copy replaces it, keeping the local-only data: the ids it was
    /// created under and the attachments and comments still waiting to be sent (negative ids).
    /// </summary>
    private void SetLocalInstances(int coId, IList<CustomInstance> instances, CustomInstanceStatuses status)
    {
        var toStore = new List<CustomInstance>();
        foreach (var instance in instances ?? new List<CustomInstance>())
        {
            var local = _model.GetLocalInstanceBy(coId, instance.CiId);
            if (local != null && LocalChangeStatuses.Contains(local.Status))
                continue;
            var standard = new CustomInstanceStandard(instance) { CoId = coId };
            if (local != null)
            {
                standard.InitialCiId = local.InitialCiId;
                standard.CreatedViewId = local.CreatedViewId;
                standard.ParentCoId = local.ParentCoId;
                standard.ParentCiId = local.ParentCiId;
                standard.ParentFieldId = local.ParentFieldId;
                foreach (var attachment in local.Attachments.Where(x => x.Id < 0 &&
                             standard.Attachments.All(y => !Equals(y.FileName, x.FileName))))
                    standard.Attachments.Add(attachment);
                foreach (var comment in local.Comments.Where(x => x.Id < 0))
                    standard.Comments.Add(comment);
            }

            toStore.Add(standard);
        }

        _model.SetLocalInstances(coId, toStore, status);
    }

    private void SaveSyncInstancesFlag()
    {
        if (_isInstancesSync)
            return;
        (_model as ICustomInstanceModelFlags)?.SaveFlag(SyncInstancesFlag, bool.TrueString);
        _isInstancesSync = true;
    }

    private bool IsInstancesSync()
    {
        return _isInstancesSync = _isInstancesSync ||
                                  (_model as ICustomInstanceModelFlags)?.GetFlag(SyncInstancesFlag) == bool.TrueString;
    }

    #endregion

    #region Local records

    public IList<CustomInstance> GetSpecifiedInstances(IList<CustomInstance> instances)
    {
        return _model.GetSpecifiedLocalInstances(instances ?? new List<CustomInstance>());
    }

    public IList<CustomInstance> GetSpecifiedInstances(IList<int> ids, int coId)
    {
        return _model.GetSpecifiedLocalInstances(ids ?? new List<int>(), coId);
    }

    public IList<CustomInstance> GetSpecifiedInstances(int coId, int createdViewId)
    {
        return _model.GetSpecifiedLocalInstances(coId, createdViewId);
    }

    public IList<CustomInstance> GetNotSyncInstances(int coId)
    {
        return _model.GetNotSyncLocalInstances(coId);
    }

    /// <summary>
    /// A negative (local) id also finds the record the server created from it.
    /// </summary>
    public CustomInstance GetInstanceBy(int coId, int ciId)
    {
        return _model.GetLocalInstanceBy(coId, ciId);
    }

    /// <summary>
    /// A record built from the given values, not stored.
    /// </summary>
    public CustomInstance GetInstanceBy(CustomInstanceValueHolder holder)
    {
        return holder == null ? null : new CustomInstanceStandard(holder);
    }

    public bool CanSaveRecordsFor(int coId)
    {
        return _model.CanSaveRecordsFor(coId);
    }

    /// <summary>
    /// Stores a record given as JSON in the server's record format.
    /// </summary>
    public void CreateOrUpdate(string json)
    {
        var instance = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<CustomInstanceStandard>(json);
        if (instance != null)
            _model.CreateOrUpdateLocalInstance(instance);
    }

    public void DeleteInstanceLocally(int coId, int ciId)
    {
        _model.DeleteLocalInstance(coId, ciId);
        RemoveRecordFromRefValues(coId, ciId);
    }

    /// <summary>
    /// Writes the values into the stored record. OldValue keeps the value the record had before
    /// its first local change, so audits compare against it.
    /// </summary>
    public void SetCustomFieldsValues(int coId, int ciId, IList<CustomFieldValueHolder> fields)
    {
        var instance = GetInstanceBy(coId, ciId);
        if (instance == null || fields == null)
            return;
        foreach (var field in fields)
        {
            var current = instance.DynamicParams.FirstOrDefault(x => x.Id == field.DynParamId);
            var value = Stringify(field.FieldValue);
            var dynParam = new CustomDynamicParamStandard(field.FieldAlias ?? current?.Alias, field.DynParamId, value,
                current == null ? null : current.OldValue ?? current.Value);
            if (current != null)
            {
                instance.DynamicParams.Remove(current);
                if (Equals(current.Value, value))
                {
                    dynParam.DefaultValue = current.DefaultValue;
                    dynParam.DefaultValues = current.DefaultValues;
                    dynParam.DefaultValueData = current.DefaultValueData;
                    dynParam.DefaultValuesData = current.DefaultValuesData;
                }
            }

            instance.DynamicParams.Add(dynParam);
        }

        _model.CreateOrUpdateLocalInstance(instance);
    }

    public void SetStates(int coId, int ciId, CustomInstanceStatuses status = CustomInstanceStatuses.Editing,
        bool inserted = true, string errMsg = null)
    {
        var local = GetInstanceBy(coId, ciId);
        if (local == null)
            return;
        var instance = new CustomInstanceStandard(local) { Status = status, Inserted = inserted };
        if (errMsg != null)
            instance.Message = errMsg;
        _model.CreateOrUpdateLocalInstance(instance);
    }

    /// <summary>
    /// A new record gets its position, creation and update marks; a stored one its update marks.
    /// </summary>
    public void SetPredefinedFields(int coId, int ciId)
    {
        var fields = _customFieldController.GetCustomFields(coId);
        if (GetInstanceBy(coId, ciId) is not CustomInstanceStandard instance || fields == null || fields.Count == 0)
            return;
        foreach (var alias in IsInstanceNew(instance) ? PredefinedFieldsOfNewRecord : PredefinedFieldsOfRecord)
            SetPredefinedField(instance, fields, alias);
        _model.CreateOrUpdateLocalInstance(instance);
    }

    public CustomInstance GetLastSubmittedInstance() => _lastSubmittedInstance;

    public void MarkLastSubmittedInstance(CustomInstance instance) => _lastSubmittedInstance = instance;

    public void ResetSubmittedInstance() => _lastSubmittedInstance = null;

    private bool IsModelExcluded(int coId)
    {
        var alias = _customObjectController.GetCustomObjectBy(coId)?.Alias;
        return alias != null && _remoteSettingsController.GetRemoteSettings().ModelSyncExclude.Contains(alias);
    }

    /// <summary>
    /// Drops the record from the values of reference fields that point at its object, in every
    /// stored record: a single reference becomes empty, a list loses the id.
    /// </summary>
    private void RemoveRecordFromRefValues(int coId, int ciId)
    {
        foreach (var customObject in _customObjectController.GetCustomObjects() ?? [])
        {
            var refFieldIds = (_customFieldController.GetCustomFields(customObject.Id) ?? [])
                .Where(x => x is ICustomFieldReference reference && reference.ReferenceCoId == coId)
                .Select(x => x.Id)
                .ToList();
            if (refFieldIds.Count == 0)
                continue;
            foreach (var instance in _model.GetLocalInstancesBy(customObject.Id))
            {
                var refParams = instance.DynamicParams
                    .Where(x => refFieldIds.Contains(x.Id) && x.Value.ToNumericArray().Contains(ciId))
                    .ToList();
                foreach (var refParam in refParams)
                {
                    var rest = refParam.Value.ToNumericArray().Where(x => x != ciId).ToList();
                    var value = refParam.Value.TrimStart().StartsWith("[")
                        ? JsonConvert.SerializeObject(rest)
                        : string.Join(",", rest);
                    instance.DynamicParams.Remove(refParam);
                    instance.DynamicParams.Add(new CustomDynamicParamStandard(refParam.Alias, refParam.Id, value,
                        refParam.OldValue));
                }

                if (refParams.Count > 0)
                    _model.CreateOrUpdateLocalInstance(instance);
            }
        }
    }

    #endregion

    #region Sending records

    public ResourceOperationResult DeleteInstanceSync(int coId, int ciId)
    {
        var instance = GetInstanceBy(coId, ciId);
        return instance != null
            ? DeleteInstanceSync(instance)
            : SendDelete(new DeleteInstance { CoId = coId, CiId = ciId });
    }

    /// <summary>
    /// A record the server never got (negative id) is only removed locally. Otherwise it is marked
    /// deleting until the server answers.
    /// </summary>
    public ResourceOperationResult DeleteInstanceSync(CustomInstance instance)
    {
        if (instance == null)
            return new ResourceOperationResult(-1, ResourceAccess.NotFound);
        if (instance.CiId < 0)
        {
            _model.DeleteLocalInstance(instance.CoId, instance.CiId);
            RemoveRecordFromRefValues(instance.CoId, instance.CiId);
            return new ResourceOperationResult(instance.CiId, ResourceAccess.Success);
        }

        SetDeletingStatus(instance.CoId, instance.CiId);
        return SendDelete(new DeleteInstance
        {
            CoId = instance.CoId,
            CiId = instance.CiId,
            ParentCoId = instance.ParentCoId,
            ParentCiId = instance.ParentCiId,
            Date = instance.LastModificationTime > 0
                ? instance.LastModificationTime.ToDateTime().ToZenralixFormatString()
                : null
        });
    }

    private ResourceOperationResult SendDelete(DeleteInstance requestData)
    {
        return PerformSync(HttpCommandInstanceDelete, requestData, FinishedOperationDelete);
    }

    /// <summary>
    /// Without a connection the record stays marked deleting, so the delete is sent again later;
    /// a refusal marks it Error with the server's message.
    /// </summary>
    private int ProcessingOfResponseDeleteFail(IReply reply)
    {
        _replyParams.TryRemove(reply.Id, out var requestData);
        var coId = (requestData as DeleteInstance)?.CoId ?? -1;
        var ciId = (requestData as DeleteInstance)?.CiId ?? -1;
        if (!IsNotDelivered(reply))
            SetErrorStatus(coId, ciId, reply.ErrorMessage);
        RaiseResourceItemAccessStatusChangeEvent(new StatusesResourceItemAccessEventArgs(
            new ResourceOperationResult(ciId, ResourceAccess.Error, reply.ErrorMessage ?? string.Empty)));
        return ciId;
    }

    private void OnFinishedUpdate(object sender, StatusesNetOperationEventArgs arg)
    {
        FinishedOperationUpdate((IReply)sender);
    }

    private ResourceOperationResult FinishedOperationUpdate(IReply reply)
    {
        return FinishedOperationBase(reply, ProcessingOfResponseUpdateOk, ProcessingOfResponseUpdateFail);
    }

    /// <summary>
    /// The values sent are written into the stored record first, so they are kept when the send
    /// fails and go out again with the record.
    /// </summary>
    private ResourceOperationResult FinishedUpdateWithInputDynParams(IReply reply)
    {
        if (_replyParams.TryGetValue(reply.Id, out var requestData) && requestData is CreateOrUpdateInstance sent)
            SetCustomFieldsValues(sent.CoId, sent.CiId, ConvertToFieldValueHolders(sent.DynamicParams));
        return FinishedOperationUpdate(reply);
    }

    /// <summary>
    /// The server's copy replaces the stored record, keeping its local-only data (see
    /// ProcessingOfTemporaryInstanceAfterSubmittingOnServer). A reply without a record leaves the
    /// stored one as sent and marks it synchronized.
    /// </summary>
    private int ProcessingOfResponseUpdateOk(IReply reply)
    {
        _replyParams.TryRemove(reply.Id, out var requestData);
        var coId = (requestData as CreateOrUpdateInstance)?.CoId ?? -1;
        var ciId = (requestData as CreateOrUpdateInstance)?.CiId ?? -1;
        var updatedInstance = reply.GetParsData<CustomInstanceStandard>();
        if (updatedInstance == null || updatedInstance.CiId <= 0)
        {
            _model.UpdateStatus(coId, ciId, CustomInstanceStatuses.Synchronized);
        }
        else
        {
            updatedInstance.Inserted = true;
            ProcessingOfTemporaryInstanceAfterSubmittingOnServer(updatedInstance, coId, ciId);
            MarkLastSubmittedInstance(updatedInstance);
            AddLocalInstance(coId, updatedInstance, CustomInstanceStatuses.Synchronized);
            ciId = updatedInstance.CiId;
        }

        RaiseResourceItemAccessStatusChangeEvent(new StatusesResourceItemAccessEventArgs(
            new ResourceOperationResult(ciId, ResourceAccess.Success, reply.ErrorMessage ?? string.Empty)));
        return ciId;
    }

    /// <summary>
    /// An update that did not reach the server leaves the record as edited, so it is sent again;
    /// a refusal marks it Error with the server's message.
    /// </summary>
    private int ProcessingOfResponseUpdateFail(IReply reply)
    {
        _replyParams.TryRemove(reply.Id, out var requestData);
        var coId = (requestData as CreateOrUpdateInstance)?.CoId ?? -1;
        var ciId = (requestData as CreateOrUpdateInstance)?.CiId ?? -1;
        if (IsNotDelivered(reply))
            _model.UpdateStatus(coId, ciId, CustomInstanceStatuses.Editing);
        else
            SetErrorStatus(coId, ciId, reply.ErrorMessage);
        RaiseResourceItemAccessStatusChangeEvent(new StatusesResourceItemAccessEventArgs(
            new ResourceOperationResult(ciId, ResourceAccess.Error, reply.ErrorMessage ?? string.Empty)));
        return ciId;
    }

    /// <summary>
    /// The new time also goes into the record passed in, so a request built from it carries it.
    /// </summary>
    private void UpdateLastModificationTime(CustomInstance instance)
    {
        var time = _serverTimeProvider.CurrentTime.Ticks;
        if (instance is CustomInstanceStandard standard)
            standard.LastModificationTime = time;
        _model.UpdateLastModificationTime(instance.CoId, instance.CiId, time);
    }

    private void SetUpdatingStatus(CustomInstance instance)
    {
        _model.UpdateStatus(instance.CoId, instance.CiId, CustomInstanceStatuses.Updating);
    }

    private void SetErrorStatus(int coId, int ciId, string message)
    {
        _model.UpdateStatus(coId, ciId, CustomInstanceStatuses.Error);
        _model.UpdateMessage(coId, ciId, message ?? string.Empty);
    }

    /// <summary>
    /// Sends a comment and waits. With replaceOfflineCopy the stored copy of it that waits to be
    /// sent (negative id) is removed first; a failed send stores it again.
    /// </summary>
    private ResourceOperationResult CreateCommentSync(CreateComments requestData, bool replaceOfflineCopy)
    {
        if (replaceOfflineCopy)
        {
            var offlineCopy = GetInstanceBy(requestData.CoId, requestData.CiId)?.Comments?
                .FirstOrDefault(x => x.Id < 0 && x.FieldId == requestData.FieldId && Equals(x.Comment, requestData.Text));
            if (offlineCopy != null)
                _model.DeleteComment(requestData.CoId, requestData.CiId, offlineCopy.Id);
        }

        return PerformSync(HttpCommandInstanceCreateComments, requestData, FinishedOperationCreateComments);
    }

    #endregion

    #region Requests and replies

    private IReply PerformSync(string command, object requestData)
    {
        var requestParams = _requestParamsData.Create();
        requestParams.HttpCommand = command;
        requestParams.Parser = _requestParserBuilder.Build();
        if (requestData != null)
            requestParams.AddHttpParams(HttpParams, requestData);
        var task = _netManager.PerformRequestAsync(requestParams);
        task.Wait();
        return task.Result;
    }

    /// <summary>
    /// Sends the request and hands the reply to its handler while the request's parameters are
    /// kept under the reply id, where the reply handlers of the other parts look them up.
    /// </summary>
    private T PerformSync<T>(string command, object requestData, Func<IReply, T> finish)
    {
        var reply = PerformSync(command, requestData);
        _replyParams.TryAdd(reply.Id, requestData);
        var result = finish(reply);
        _replyParams.TryRemove(reply.Id, out _);
        return result;
    }

    /// <summary>
    /// Runs the handler for the reply's outcome; its value is the result id. A handler that throws
    /// (an unreadable reply) gives a ServerError result.
    /// </summary>
    private ResourceOperationResult FinishedOperationBase(IReply reply, Func<IReply, int> processingOk,
        Func<IReply, int> processingFail)
    {
        _statusesNetOperation = reply.Status;
        var status = ToResourceAccess(reply.Status);
        ResourceOperationResult result;
        try
        {
            var id = status == ResourceAccess.Success ? processingOk(reply) : processingFail?.Invoke(reply) ?? -1;
            result = new ResourceOperationResult(id, status, status == ResourceAccess.Success
                ? string.Empty
                : reply.ErrorMessage ?? string.Empty);
        }
        catch (Exception e)
        {
            Logger.Error($"Reply {reply.Id} ({reply.Status}) could not be processed: {e.Message} {e.StackTrace}", e);
            status = ResourceAccess.ServerError;
            result = new ResourceOperationResult(-1, status, e.Message);
        }

        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
        return result;
    }

    private static ResourceAccess ToResourceAccess(NetOperation status) => status switch
    {
        NetOperation.Success => ResourceAccess.Success,
        NetOperation.Offline => ResourceAccess.NoInternetConnection,
        NetOperation.Timeout => ResourceAccess.Timeout,
        NetOperation.Unauthorized => ResourceAccess.Unauthorized,
        NetOperation.Expired => ResourceAccess.Forbidden,
        NetOperation.NotFound => ResourceAccess.NotFound,
        _ => ResourceAccess.ServerError
    };

    /// <summary>
    /// The request did not reach the server (no connection, or no answer in time), or the server
    /// did not know its session: the reply signs in again, and the record goes with the next sync.
    /// </summary>
    private static bool IsNotDelivered(IReply reply) =>
        reply.Status is NetOperation.Offline or NetOperation.Timeout or NetOperation.Unauthorized;

    private void RaiseResourceItemAccessStatusChangeEvent(StatusesResourceItemAccessEventArgs args)
    {
        ResourceItemAccessStatusChangeEvent?.Invoke(this, args);
    }

    /// <summary>
    /// The value of the record's field with this alias; fields sent without an alias are found
    /// through the object's field list.
    /// </summary>
    private string GetValueFromDynamicBy(CustomInstance instance, string alias)
    {
        if (instance == null)
            return null;
        var dynParam = instance.DynamicParams.FirstOrDefault(x => Equals(x.Alias, alias));
        if (dynParam == null)
        {
            var fieldId = _customFieldController.GetCustomFields(instance.CoId)?.FirstOrDefault(x => Equals(x.Alias, alias))?.Id;
            dynParam = fieldId == null ? null : instance.DynamicParams.FirstOrDefault(x => x.Id == fieldId);
        }

        return dynParam?.Value;
    }

    /// <summary>
    /// A field value as stored text: lists as JSON arrays, numbers culture-invariant, booleans as
    /// true/false.
    /// </summary>
    private static string Stringify(object value) => value switch
    {
        null => null,
        string text => text,
        bool flag => flag ? "true" : "false",
        System.Collections.IEnumerable => JsonConvert.SerializeObject(value),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString()
    };

    #endregion
}
