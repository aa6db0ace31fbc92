/*
 * Handles the replies for comment creation, instance creation failures, autocomplete, reference,
 * journal, update and hash requests, and pushes locally held attachments, comments and audits to
 * the server in the background. Failure and offline replies for created records are turned into
 * local records with temporary negative ids, so work done offline survives until it can be resent.
 * Request parameters are parked in _replyParams under the reply id and taken out by the handler
 * that processes that reply. Most query handlers keep the last reply status in
 * _statusesNetOperation and turn any non-success status into a ResourceOperationResultException.
 */
using System.Collections;
using System.Collections.Concurrent;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Exceptions;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.TimeProviders;
using Action = System.Action;
using Task = System.Threading.Tasks.Task;
using ResourceAccess = Zenralix.Interfaces.Components.Globals.Statuses.ResourceAccess;
using ParametersForNetRequests = Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Controllers;

public partial class CustomInstanceControllerStandard : ICustomInstanceControllerCrUDExt
{
    /// <summary>
    /// Merges comments made on the temporary record into the record the server created, matching by
    /// Id so a comment already present is not added twice; createdInstance.Comments must not be
    /// null, while a null temporary record or comment list adds nothing.
    /// </summary>
    private void CopyLocalCommentsIfExist(CustomInstance temporaryInstance, CustomInstance createdInstance)
    {
        temporaryInstance?.Comments?.ToList().ForEach(comment =>
        {
            if (createdInstance.Comments.FirstOrDefault(x => x.Id == comment.Id) == null)
                createdInstance.Comments.Add(comment);
        });
    }

    /// <summary>
    /// Runs on a background task, so the caller returns before any upload starts.
    /// </summary>
    private void SendNotSyncedAttachmentsIfExist(CustomInstance instance)
    {
        Task.Factory.StartNew(() =>
        {
            // Logs -1 when the record or its attachment list is null, which tells that case apart
            // from an empty list.
            Logger.Debug($"SendNotSyncedAttachmentsIfExist, Attachments.Count = {instance?.Attachments?.Count ?? -1}");
            if (instance?.Attachments?.Count > 0)
                instance.Attachments.ToList().ForEach(attachment =>
                {
                    // Only New, Uploading and NotCopied attachments are sent; Uploading is
                    // included so an upload cut off earlier is retried.
                    if (attachment.Status == CustomAttachmentStatuses.New || attachment.Status == CustomAttachmentStatuses.Uploading || attachment.Status == CustomAttachmentStatuses.NotCopied)
                    {
                        // The status is set to Uploading before the send, so the stored attachment
                        // is not left as New while its upload is in flight.
                        _model.SetAttachmentStatus(attachment, CustomAttachmentStatuses.Uploading);
                        var attachmentInfo = new AttachmentInfo(attachment);
                        Logger.Debug(
                            $"SendNotSyncedAttachmentsIfExist=>attachmentInfo.FileName=[{attachmentInfo.FileName}]");
                        CreateAttachmentSync(instance.CoId, instance.CiId, attachmentInfo, attachment.FieldId, attachment.IsFileField, false);
                    }
                });
        });
    }

    /// <summary>
    /// Resends every comment whose status is not Ok on a background task; each comment is cast to
    /// CustomCommentStandard, so another comment type would make the cast throw inside the task.
    /// </summary>
    private void SendNotSyncedCommentsIfExist(CustomInstance instance)
    {
        Task.Factory.StartNew(() =>
        {
            var list = instance.Comments.Where(x => x.Status != CustomCommentStatuses.Ok).Select(x => (CustomCommentStandard)x).ToList();
            foreach (var item in list)
            {
                var requestData = new ParametersForNetRequests.CreateComments
                {
                    CoId = instance.CoId,
                    CiId = instance.CiId,
                    FieldId = item.FieldId,
                    Text = item.Comment
                };
                // The comment is sent against the record as it is now: a comment copied from the
                // temporary record still carries the temporary ids. The offline copy is replaced.
                CreateCommentSync(requestData, true);
            }
        });
    }

    /// <summary>
    /// The order matters: local audits are first moved from InitialCiId to the record's Id, and
    /// only then are they created and updated on the server under CiId.
    /// </summary>
    private void SendNotSyncedAuditsIfExist(CustomInstance instance)
    {
        if (instance == null) return;
        Logger.Debug($"Send not synced audits for coId = {instance.CoId}, " +
                     $"ciId = {instance.CiId}, initialCiId = {instance.InitialCiId}");
        _customFieldAuditController.UpdateCiId(instance.CoId, instance.InitialCiId, instance.Id);
        var resultCreate = _customFieldAuditController.CreateAuditRecords(instance.CoId, instance.CiId);
        Logger.Debug($"Create audits for coId = {instance.CoId}, " +
                     $"ciId = {instance.CiId} returned = {resultCreate.Status.GetDescription()}");
        var resultUpdate = _customFieldAuditController.UpdateAuditRecords(instance.CoId, instance.CiId);
        Logger.Debug($"Update audits for coId = {instance.CoId}, " +
                     $"ciId = {instance.CiId} returned = {resultUpdate.Status.GetDescription()}");
    }

    /// <summary>
    /// Handles a failed or offline reply to a create request, using the CreateOrUpdateInstance
    /// parameters parked for this reply; if they are missing, coId and the temporary id both fall
    /// back to -1, so no local record is found.
    /// </summary>
    private int ProcessingOfResponseCreateFail(IReply reply)
    {
        Logger.Debug(nameof(ProcessingOfResponseCreateFail));
        _replyParams.TryRemove(reply.Id, out var param);
        var coId = (param as ParametersForNetRequests.CreateOrUpdateInstance)?.CoId ?? -1;
        var temporaryInstanceId = (param as ParametersForNetRequests.CreateOrUpdateInstance)?.TemporaryInstanceId ?? -1;
        var instance = _model.GetLocalInstanceBy(coId, temporaryInstanceId);
        if (instance != null)
        {
            // Only when offline are field changes saved as local Add audits, so they can be sent
            // later by SendNotSyncedAuditsIfExist.
            if (reply.Status == Statuses.NetOperation.Offline)
                CreateAuditsFor(instance, coId, AuditTypes.Add);
            var customInstanceStandard = instance as CustomInstanceStandard;
            if (customInstanceStandard != null)
            {
                if (reply.Status != Statuses.NetOperation.Offline)
                {
                    customInstanceStandard.Message = reply.ErrorMessage ?? string.Empty;
                    // A server error moves a New record to Error only when a message came back; an
                    // empty message leaves the status as it was. Offline keeps the record as New
                    // so it is resent.
                    if (customInstanceStandard.Status == CustomInstanceStatuses.New && !string.IsNullOrEmpty(reply.ErrorMessage))
                        customInstanceStandard.Status = CustomInstanceStatuses.Error;
                }
                else customInstanceStandard.Status = CustomInstanceStatuses.New;
                // The view and parent links are copied back from the request, so a later resend
                // can rebuild the same relations.
                customInstanceStandard.CreatedViewId = (param as ParametersForNetRequests.CreateOrUpdateInstance)?.CreatedViewId ?? 0;
                customInstanceStandard.ParentCoId = (param as ParametersForNetRequests.CreateOrUpdateInstance)?.ParentCoId ?? 0;
                customInstanceStandard.ParentCiId = (param as ParametersForNetRequests.CreateOrUpdateInstance)?.ParentCiId ?? 0;
            }
            _model.CreateOrUpdateLocalInstance(instance);
        }
        // The Error access status is raised for the temporary id whether the reply was offline or
        // an error.
        RaiseResourceItemAccessStatusChangeEvent(new StatusesResourceItemAccessEventArgs(new ResourceOperationResult(temporaryInstanceId, ResourceAccess.Error, reply.ErrorMessage ?? string.Empty)));
        return temporaryInstanceId;
    }
    /// <summary>
    /// Writes a local audit for each audit-enabled field whose value changed, comparing old and new
    /// text without regard to case.
    /// </summary>
    private void CreateAuditsFor(CustomInstance instance, int coId, AuditTypes type)
    {
        var fields = _customFieldController.GetCustomFields(coId) ?? new List<ICustomField>();
        var customDynamicParams = instance?.DynamicParams ?? new List<CustomDynamicParam>();
        foreach (var param in customDynamicParams)
        {
            // The new value falls back to DefaultValue.Name, then to an empty string. Example:
            // OldValue "Yes", Value null, DefaultValue.Name "yes" gives "yes" against "yes", so no
            // audit is written.
            var changed = !(param.OldValue ?? string.Empty).ToLower().Equals((param.Value ?? param.DefaultValue?.Name ?? string.Empty).ToLower());
            if (fields.Any(x => x.Id == param.Id && x.IsAudit) && changed)
                _customFieldAuditController.AddLocalAudit(coId, instance?.CiId ?? -1, param.Id, _serverTimeProvider.CurrentTime, param.OldValue, param.Value ?? param.DefaultValue?.Name ?? string.Empty, type);
        }
    }

    /// <summary>
    /// Success returns the parsed list; Error maps to SyncFailed, Offline to OperationNotAllowed
    /// with the default offline message, and any other status to Error.
    /// </summary>
    private IList<CustomReferenceInstance> FinishedOperationAutocomplete(IReply reply)
    {
        _statusesNetOperation = reply.Status;
        if (_statusesNetOperation == Statuses.NetOperation.SuccessfulUpdate)
            return reply.GetParsData<List<CustomReferenceInstance>>().ToList();
        if (_statusesNetOperation == Statuses.NetOperation.Error)
            throw new ResourceOperationResultException(new ResourceOperationResult(-1, ResourceAccess.SyncFailed, reply.ErrorMessage));
        if (_statusesNetOperation == Statuses.NetOperation.Offline)
            throw new ResourceOperationResultException(new ResourceOperationResult(-1, ResourceAccess.OperationNotAllowed, DefaultOfflineErrorMessage));

        throw new ResourceOperationResultException(new ResourceOperationResult(-1, ResourceAccess.Error, reply.ErrorMessage));
    }

    /// <summary>
    /// There is no offline branch here, so an offline reply ends in the final throw with
    /// ResourceAccess.Error.
    /// </summary>
    private IReferenceDynamicParam FinishedOperationFieldsReference(IReply reply)
    {
        _statusesNetOperation = reply.Status;
        if (_statusesNetOperation == Statuses.NetOperation.SuccessfulUpdate)
            return reply.GetParsData<ReferenceDynamicParamStandard>();
        if (_statusesNetOperation == Statuses.NetOperation.Error)
            throw new ResourceOperationResultException(new ResourceOperationResult(-1, ResourceAccess.SyncFailed, reply.ErrorMessage));

        throw new ResourceOperationResultException(new ResourceOperationResult(-1, ResourceAccess.Error, reply.ErrorMessage));
    }

    /// <summary>
    /// A successful reply is stored locally before it is returned, and an offline reply is answered
    /// from that local store, so journals already fetched stay readable offline.
    /// </summary>
    private IList<IJournalDynamicParam> FinishedOperationMessagesJournal(IReply reply, ParametersForNetRequests.GetJournalFieldMessages requestData)
    {
        _statusesNetOperation = reply.Status;
        if (_statusesNetOperation == Statuses.NetOperation.SuccessfulUpdate)
        {
            IList<IJournalDynamicParam> jornals = reply.GetParsData<List<JournalDynamicParamStandard>>().Cast<IJournalDynamicParam>().ToList();
            _model.InsertJournals(requestData.CoId, requestData.CiId, requestData.FieldId, jornals);
            return jornals;
        }

        if (_statusesNetOperation == Statuses.NetOperation.Error)
            throw new ResourceOperationResultException(new ResourceOperationResult(-1, ResourceAccess.SyncFailed, reply.ErrorMessage));
        if (_statusesNetOperation == Statuses.NetOperation.Offline)
            return _model.GetJournals(requestData.CoId, requestData.CiId, requestData.FieldId);

        throw new ResourceOperationResultException(new ResourceOperationResult(-1, ResourceAccess.Error, reply.ErrorMessage));
    }

    /// <summary>
    /// Returns -1 when the object controller is null or the "sys_comment" object is not found.
    /// </summary>
    private int GetCommentCustomObjectId()
    {
        return _customObjectController?.GetCustomObjectBy("sys_comment")?.Id ?? -1;
    }

    #region Создание комментария к содержимому поля экземпляра.

    /// <summary>
    /// Обработчик события поступления ответа на запрос создания комментария.
    /// </summary>
    /// <param name="sender">объект вызвавший событие</param>
    /// <param name="arg">информация о событии</param>
    private void OnFinishedCreateComments(object sender, StatusesNetOperationEventArgs arg)
    {
        FinishedOperationCreateComments((IReply)sender);
    }

    /// <summary>
    /// Обработчик ответа на запрос комментария
    /// </summary>
    /// <param name="reply">ответ</param>
    private ResourceOperationResult FinishedOperationCreateComments(IReply reply)
    {
        return FinishedOperationBase(reply, ProcessingOfResponseCreateCommentsOk, ProcessingOfResponseCreateCommentsFail);
    }

    /// <summary>
    /// The server answers with the comment as its own record; its CoId is replaced by the comment
    /// object id before it is stored locally.
    /// </summary>
    private int ProcessingOfResponseCreateCommentsOk(IReply reply)
    {
        var instance = reply.GetParsData<CustomInstanceStandard>(); ;
        if (instance != null)
        {
            instance.CoId = GetCommentCustomObjectId();
            _model.CreateOrUpdateLocalInstance(instance);
            _replyParams.TryRemove(reply.Id, out var param);
            // The parked request parameters give the record and field the comment belongs to; the
            // comment takes the server record Id, is marked Ok and is saved on that record.
            var currentInstance = GetInstanceBy((param as ParametersForNetRequests.CreateComments)?.CoId ?? -1, (param as ParametersForNetRequests.CreateComments)?.CiId ?? -1);
            CustomComment comment = new CustomCommentStandard((param as ParametersForNetRequests.CreateComments)?.CoId ?? -1, (param as ParametersForNetRequests.CreateComments)?.CiId ?? -1, instance.Id, (param as ParametersForNetRequests.CreateComments)?.FieldId ?? -1, (param as ParametersForNetRequests.CreateComments)?.Text ?? string.Empty, CustomCommentStatuses.Ok);
            currentInstance?.Comments.Add(comment);
            _model.CreateOrUpdateLocalInstance(currentInstance);
            return instance.CiId;
        }
        return -1;
    }

    /// <summary>
    /// Whatever the failure, the comment is kept locally with a temporary id: status New when
    /// offline so it is resent, Error otherwise.
    /// </summary>
    private int ProcessingOfResponseCreateCommentsFail(IReply reply)
    {
        var instance = reply.GetParsData<CustomInstanceStandard>();
        _replyParams.TryRemove(reply.Id, out var param);
        var commentStatus = reply.Status == Statuses.NetOperation.Offline ? CustomCommentStatuses.New : CustomCommentStatuses.Error;
        var tempInstanceIdCreateComment = CreateOfflineComment((param as ParametersForNetRequests.CreateComments), commentStatus);
        // When the reply still carries a server record with a positive CiId, it is stored locally
        // under the comment object with the Error status.
        if (instance != null && instance.CiId > 0)
        {
            var coId = GetCommentCustomObjectId();
            AddLocalInstance(coId, instance, CustomInstanceStatuses.Error);
        }
        return tempInstanceIdCreateComment;
    }

    /// <summary>
    /// Сохранение комментария в кэше не синхронизированного с БД.
    /// </summary>
    /// <param name="requestData">объект запроса</param>
    /// <param name="status">статус комментария</param>
    private int CreateOfflineComment(ParametersForNetRequests.CreateComments requestData, CustomCommentStatuses status = CustomCommentStatuses.New)
    {
        // Temporary ids count down from -1 below the smallest id on the record. Example: ids 5 and
        // -2 give Math.Min(-2, 0) = -2 and a new id of -3; with no comments Min yields null, so
        // the id is 0 - 1 = -1.
        var instanceNeedAddComment = GetInstanceBy(requestData.CoId, requestData.CiId);
        var temporaryInstanceId = Math.Min(instanceNeedAddComment?.Comments?.Min(x => x?.Id) ?? 0, 0);
        var comment = new CustomCommentStandard(requestData.CoId, requestData.CiId, temporaryInstanceId - 1, requestData.FieldId, requestData.Text, status);
        // If the record or its comment list is missing, the comment is not stored, but the
        // computed id is still returned.
        if (instanceNeedAddComment?.Comments != null)
        {
            instanceNeedAddComment.Comments.Add(comment);
            _model.CreateOrUpdateLocalInstance(instanceNeedAddComment);
        }
        return temporaryInstanceId - 1;
    }

    #endregion

    /// <summary>
    /// Returns null, not an empty list, while instances are not yet synced, so callers must handle
    /// null.
    /// </summary>
    private IList<CustomInstance> GetInstancesBy(int coId)
    {
        return IsInstancesSync() ? _model.GetLocalInstancesBy(coId) : null;
    }

    /// <summary>
    /// Maps reply statuses in the same way as FinishedOperationAutocomplete.
    /// </summary>
    private IList<CustomReferenceInstance> FinishedOperationGetRtl(IReply reply)
    {
        _statusesNetOperation = reply.Status;
        switch (_statusesNetOperation)
        {
            case Statuses.NetOperation.SuccessfulUpdate:
                return reply.GetParsData<List<CustomReferenceInstance>>().ToList();
            case Statuses.NetOperation.Error:
                throw new ResourceOperationResultException(new ResourceOperationResult(-1, ResourceAccess.SyncFailed, reply.ErrorMessage));
            case Statuses.NetOperation.Offline:
                throw new ResourceOperationResultException(new ResourceOperationResult(-1, ResourceAccess.OperationNotAllowed, DefaultOfflineErrorMessage));
            default:
                throw new ResourceOperationResultException(new ResourceOperationResult(-1, ResourceAccess.Error, reply.ErrorMessage));
        }
    }

    /// <summary>
    /// "1" and "true" in any case give true; every other string, including "yes", gives false.
    /// value must not be null.
    /// </summary>
    private bool ConvertToBoolean(string value)
    {
        var s = value.ToLower();
        return "1" == s || "true" == s;
    }
    private ResourceOperationResult<IList<CustomInstancesUpdate>> FinishedOperationGetInstancesUpdates(IReply reply)
    {
        _statusesNetOperation = reply.Status;
        switch (_statusesNetOperation)
        {
            case Statuses.NetOperation.SuccessfulUpdate:
                // The success result carries the reply id and the parsed update list.
                return new ResourceOperationResult<IList<CustomInstancesUpdate>>(reply.Id, ResourceAccess.Success, reply.ErrorMessage, reply.GetParsData<List<CustomInstancesUpdate>>().ToList());
            case Statuses.NetOperation.Error:
                throw new ResourceOperationResultException(new ResourceOperationResult(-1, ResourceAccess.SyncFailed, reply.ErrorMessage));
            case Statuses.NetOperation.Offline:
                throw new ResourceOperationResultException(new ResourceOperationResult(-1, ResourceAccess.OperationNotAllowed, DefaultOfflineErrorMessage));
            default:
                throw new ResourceOperationResultException(new ResourceOperationResult(-1, ResourceAccess.Error, reply.ErrorMessage));
        }
    }

    /// <summary>
    /// Any status other than SuccessfulUpdate, and a success reply that parses to null, both give
    /// an empty list rather than an exception.
    /// </summary>
    private IList<CSyncScopeFull> FinishedOperationHashes(IReply reply)
    {
        _statusesNetOperation = reply.Status;
        if (_statusesNetOperation == Statuses.NetOperation.SuccessfulUpdate)
        {
            return reply.GetParsData<List<CSyncScopeFull>>() ?? [];
        }
        return [];
    }

    /// <summary>
    /// Performs the find request synchronously: it blocks on the async reply before handling it.
    /// </summary>
    private IList<CustomInstance> RequestFindOnServer(int coId, IDictionary<string, object> searchParams)
    {
        var requestData = new ParametersForNetRequests.FindInstances
        {
            CoId = coId,
            WhereCondition = BuildWhereCondition(searchParams),
        };
        var request = _requestParamsData.Create();
        request.HttpCommand = HttpCommandFind;
        request.Parser = _requestParserBuilder.Build();
        request.Priority = RequestPriority.Normal;
        request.AddHttpParams(HttpParams, requestData);
        var asyncReply = _netManager.PerformRequestAsync(request);
        asyncReply.Wait();
        // The request parameters are registered under the reply id before
        // FinishedOperationRequestFind runs, so they are in _replyParams when that handler runs.
        _replyParams.TryAdd(asyncReply.Result.Id, requestData);
        return FinishedOperationRequestFind(asyncReply.Result);
    }
}
