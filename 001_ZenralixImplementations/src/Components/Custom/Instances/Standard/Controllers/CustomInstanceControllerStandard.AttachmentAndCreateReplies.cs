/*
 * Handles server replies for duplicating, linking and deleting attachments and for creating
 * instances, and keeps local instances in step with the server. Each FinishedOperation method
 * passes the reply to FinishedOperationBase with a success handler and, except for delete, a
 * failure handler. Every handler removes the request parameters from _replyParams by reply.Id and
 * uses them to find the local instance to change through _model. When a request cannot reach the
 * server, an offline attachment is stored with an id below zero and below every existing id. The
 * successful create path replaces the temporary local instance with the server one, carrying over
 * its local data.
 */
#pragma warning disable CS0809

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Controllers
{
    /// <summary>
    /// Класс - контроллер для работы с множеством Экземпляров карточек произвольного объекта системы
    /// </summary>
    public partial class CustomInstanceControllerStandard : ICustomInstanceControllerCrUDExt
    {
        /// <summary>
        /// Создает "оффлайн" вложение, в случае ошибки создания "онлайн" вложения
        /// </summary>
        /// <param name="requestData">Данные для создания вложений</param>
        /// <returns>Id созданного вложения</returns>
        private int CreateOfflineAttachment(CreateAttachments requestData)
        {
            var attInfo = requestData.AttachmentInfo;
            var sourceInstance = GetInstanceBy(requestData.CoId, requestData.CiId);
            //Id для "оффлайн" вложения вычисляем как минимальное значение ниже 0: 
            int minAttachmentId;
            // A non-negative TempId means no offline id was assigned yet, so one is computed: with
            // ids 5 and -2 the minimum is -2 and the new id is -3; with only positive ids, or no
            // attachments at all, the nullable Min gives a value capped at 0, so the result is -1.
            if (attInfo.TempId >= 0)
            {
                minAttachmentId = Math.Min(sourceInstance?.Attachments?.Min(x => x?.Id) ?? 0, 0) - 1;
            }
            else
            {
                // A negative TempId is used unchanged, so the returned id matches the one the
                // caller already holds.
                minAttachmentId = attInfo.TempId;
            }

            // The placeholder gets status CreatedOffline; later removal by file name looks for
            // this status.
            var newAttachment =
                new CustomAttachmentStandard(attInfo.FileName, CustomAttachmentStatuses.CreatedOffline,
                                             attInfo.Latitude, attInfo.Longitude, attInfo.Altitude, attInfo.CreatedAt,
                                             attInfo.CreatedBy, minAttachmentId, requestData.FieldId, attInfo.ExifData,
                                             requestData.IsFileField)
                { CoId = requestData.CoId, CiId = requestData.CiId, FileSize = attInfo.FileSize };

            // If the instance is not cached locally or has no attachment list, nothing is stored,
            // but the computed id is still returned.
            if (sourceInstance?.Attachments != null)
            {
                sourceInstance.Attachments.Add(newAttachment);
                _model.CreateOrUpdateLocalInstance(sourceInstance);
            }

            return minAttachmentId;
        }

        /// <summary>
        /// Removes the first offline placeholder (CreatedOffline or
        /// DuplicatedAndNeedToSaveOnServer) with the same file name, and saves the instance even
        /// when nothing matched.
        /// </summary>
        private void RemoveNeedSyncAttachment(CustomInstance instance, string fileName)
        {
            var result = instance?.Attachments?.FirstOrDefault(x =>
                                                               (x.Status == CustomAttachmentStatuses.CreatedOffline ||
                                                                x.Status ==
                                                                CustomAttachmentStatuses.DuplicatedAndNeedToSaveOnServer) &&
                                                               Equals(x.FileName, fileName));
            if (result != null)
            {
                instance.Attachments.Remove(result);
            }
            _model.CreateOrUpdateLocalInstance(instance);
        }

        /// <summary>
        /// Duplicate and link share the success handler and differ only in the status given to the
        /// offline fallback.
        /// </summary>
        private ResourceOperationResult FinishedOperationDuplicateAttachment(IReply reply)
        {
            return FinishedOperationBase(reply, ProcessingOfResponseDuplicateOrLinkAttachmentOk,
                                         ProcessingOfResponseDuplicateAttachmentFail);
        }

        /// <summary>
        /// The reply body is the attachment record itself, so it is stored under the attachment
        /// custom object's id rather than the target instance's. If the body does not parse, the
        /// handler returns -1 at once.
        /// </summary>
        private int ProcessingOfResponseDuplicateOrLinkAttachmentOk(IReply reply)
        {
            var data = reply.GetParsData<CustomInstanceStandard>();
            if (data == null)
                return -1;

            data.CoId = GetAttachmentCustomObjectId();
            _model.CreateOrUpdateLocalInstance(data);

            // TryRemove both reads and drops the parameters; if they are missing, the cast gives
            // null and the lookups below use -1.
            _replyParams.TryRemove(reply.Id, out var requestData);
            var sourceInstance = GetInstanceBy((requestData as DuplicateOrLinkAttachments)?.CoId ?? -1,
                                               (requestData as DuplicateOrLinkAttachments)?.CiId ?? -1);

            var coEngine = GetCoEngine();

            // Engines below 2 use the older field names: engine 1 reads "sys_position_lat", engine
            // 2 reads "p_lat".
            var fileFileName = coEngine < 2 ? "file_file_name" : "file_name";
            var sysPositionLat = coEngine < 2 ? "sys_position_lat" : "p_lat";
            var sysPositionLong = coEngine < 2 ? "sys_position_long" : "p_lon";
            var sysPositionAlt = coEngine < 2 ? "sys_position_alt" : "p_alt";

            var lat = GetDoubleValueFromDynamicBy(data, sysPositionLat);
            var lon = GetDoubleValueFromDynamicBy(data, sysPositionLong);
            var alt = GetDoubleValueFromDynamicBy(data, sysPositionAlt);
            var fileName = GetValueFromDynamicBy(data, fileFileName);

            // The boolean argument is true only when the request's FieldId is positive, so a
            // missing request (FieldId -1) gives false.
            var serverAttachment = new CustomAttachmentStandard(data.Id,
                                                                (requestData as DuplicateOrLinkAttachments)?.FieldId ??
                                                                -1,
                                                                ((requestData as DuplicateOrLinkAttachments)?.FieldId ??
                                                                 -1) > 0, fileName, string.Empty, string.Empty,
                                                                CustomAttachmentStatuses.ExistOnServer, lat, lon, alt);

            if (sourceInstance != null)
            {
                // The server entry is added before the cleanup; the cleanup matches only offline
                // statuses, so the new ExistOnServer entry with the same file name is not removed.
                sourceInstance.Attachments.Add(serverAttachment);
                RemoveNeedSyncAttachment(sourceInstance, fileName);
            }

            return serverAttachment.Id;
        }

        /// <summary>
        /// A failed duplicate falls back to a placeholder with status
        /// CreatedOfflineAndNeedToSaveOnServer.
        /// </summary>
        private int ProcessingOfResponseDuplicateAttachmentFail(IReply reply)
        {
            return ProcessingOfResponseDuplicateOrLinkAttachmentFail(reply,
                                                                     CustomAttachmentStatuses.CreatedOfflineAndNeedToSaveOnServer);
        }

        /// <summary>
        /// Shared failure path for duplicate and link; the status decides how an offline
        /// placeholder is marked if one has to be created.
        /// </summary>
        private int ProcessingOfResponseDuplicateOrLinkAttachmentFail(IReply reply, CustomAttachmentStatuses status)
        {
            var data = reply.GetParsData<CustomInstanceStandard>();
            _replyParams.TryRemove(reply.Id, out var requestData);
            var dataParse = requestData as DuplicateOrLinkAttachments;
            var attachmentId = dataParse?.AttachmentId ?? -1;
            // NotFound is handled as an offline case: the request is kept locally instead of being
            // dropped.
            if (reply.Status == NetOperation.NotFound)
            {
                //Пробуем найти аналог уже созданного запроса по дублированию/привязке объекта, но офлайн
                var syncInstance = GetInstanceBy(dataParse?.CoId ?? -1, dataParse?.CiId ?? -1);
                // If the target already holds an entry copied from this source attachment, the
                // source id is returned and no second placeholder is created; "== true" also
                // covers a null list.
                if (syncInstance?.Attachments?.Any(x => Equals(x.SourceAttachmentId, attachmentId)) == true)
                {
                    return attachmentId;
                }
                return CreateOfflineAttachment(requestData as DuplicateOrLinkAttachments, status);
            }

            // For other failures the next free negative id is computed, e.g. smallest id -4 gives
            // -5, and returned without any attachment being created under it.
            var minAttachmentId = Math.Min(GetMinAttachmentIdFor(dataParse?.CoId ?? -1, dataParse?.CiId ?? -1), 0) - 1;
            // A reply carrying a real instance (CiId above 0) is stored as Synchronized under the
            // request's CoId.
            if (data != null && data.CiId > 0)
            {
                var coId = dataParse?.CoId ?? -1;
                AddLocalInstance(coId, data, CustomInstanceStatuses.Synchronized);
            }

            // The instance is read again after that store, and any pending offline copy of the
            // source attachment is dropped from it.
            var targetInstance = GetInstanceBy(dataParse?.CoId ?? -1, dataParse?.CiId ?? -1);
            RemoveNeedSyncAttachment(targetInstance, dataParse?.AttachmentId ?? -1);

            return minAttachmentId;
        }

        /// <summary>
        /// Matches only entries copied from a positive source id and still waiting to be saved.
        /// Unlike the file-name overload, it saves the instance only when it removed something.
        /// </summary>
        private void RemoveNeedSyncAttachment(CustomInstance? instance, int sourceAttachmentId)
        {
            var result = instance?.Attachments?.FirstOrDefault(x =>
                                                               (x.SourceAttachmentId ?? 0) > 0 &&
                                                               x.SourceAttachmentId == sourceAttachmentId &&
                                                               (x.Status ==
                                                                CustomAttachmentStatuses.CreatedOfflineAndNeedToSaveOnServer ||
                                                                x.Status ==
                                                                CustomAttachmentStatuses.LinkedOfflineAndNeedToSaveOnServer));
            if (result == null)
                return;

            instance.Attachments.Remove(result);
            _model.CreateOrUpdateLocalInstance(instance);
        }

        /// <summary>
        /// Builds the offline copy for a failed duplicate or link, reading file name, position and
        /// owner from the locally cached attachment record.
        /// </summary>
        private int CreateOfflineAttachment(DuplicateOrLinkAttachments requestData, CustomAttachmentStatuses status)
        {
            var sourceInstance = GetInstanceBy(requestData.CoId, requestData.CiId);

            // These defaults remain when the attachment record is not cached: zero position, empty
            // name and -1 owner ids.
            double lat = 0, lon = 0, alt = 0;
            var fileName = string.Empty;
            var attachmentCoId = -1;
            var attachmentCiId = -1;
            // Id для "оффлайн" вложения вычисляем как минимальное значение ниже 0: 
            var minAttachmentId =
                Math.Min(sourceInstance?.Attachments?.OrderBy(x => x?.Id).FirstOrDefault()?.Id ?? 0, 0) - 1;
            var dynCoId = GetAttachmentCustomObjectId();
            // Attachments are instances of the attachment custom object, so the source is looked
            // up by AttachmentId under that object's id.
            var customObject = GetInstanceBy(dynCoId, requestData.AttachmentId);
            if (customObject != null)
            {
                var coEngine = GetCoEngine();

                var fileFileName = coEngine < 2 ? "file_file_name" : "file_name";
                var sysPositionLat = coEngine < 2 ? "sys_position_lat" : "p_lat";
                var sysPositionLong = coEngine < 2 ? "sys_position_long" : "p_lon";
                var sysPositionAlt = coEngine < 2 ? "sys_position_alt" : "p_alt";

                lat = GetDoubleValueFromDynamicBy(customObject, sysPositionLat);
                lon = GetDoubleValueFromDynamicBy(customObject, sysPositionLong);
                alt = GetDoubleValueFromDynamicBy(customObject, sysPositionAlt);
                fileName = GetValueFromDynamicBy(customObject, fileFileName);
                // parent_object_id and parent_record_id name the instance that owns the original
                // attachment; -1 is passed as the fallback, and the owner lookup below needs both
                // ids to be positive.
                attachmentCoId = GetValueFromDynamicBy(customObject, "parent_object_id").ToNumeric(-1);
                attachmentCiId = GetValueFromDynamicBy(customObject, "parent_record_id").ToNumeric(-1);
            }
            // The copy is stamped with the current server time in UTC, no creator and empty exif
            // data. SourceAttachmentId links it to the original, so the failure handler can find
            // it and skip a second copy.
            var newAttachment =
                new CustomAttachmentStandard(fileName, status, lat, lon, alt,
                                             _serverTimeProvider.CurrentTime.ToUniversalTime(),
                                             null, minAttachmentId, requestData.FieldId,
                                             string.Empty, false) 
                {
                    SourceAttachmentId = requestData.AttachmentId
                };

            var sourseInstanceforAttachment = attachmentCoId > 0 && attachmentCiId > 0
                ? GetInstanceBy(attachmentCoId, attachmentCiId)
                : null;//ищем экземпляр к которому привязан аттачмент, чтобы получить его параметры доступа
            if (sourseInstanceforAttachment != null)
            {
               // FirstOrDefault gives null when the owner's list has no entry with this id, and
               // that null is what Duplicate receives.
               var sourceAttachmentForInstance =
                    sourseInstanceforAttachment.Attachments.FirstOrDefault(x => x.Id == requestData.AttachmentId);
                newAttachment.Duplicate(sourceAttachmentForInstance);
            }

            // As in the other overload, an uncached target gets nothing stored but still gets the
            // id back.
            if (sourceInstance?.Attachments != null)
            {
                sourceInstance.Attachments.Add(newAttachment);
                _model.CreateOrUpdateLocalInstance(sourceInstance);
            }

            return minAttachmentId;
        }

        /// <summary>
        /// Returns the lowest attachment id, capped at 0: ids 3, -1 and -6 give -6; only positive
        /// ids or an empty list give 0. Callers subtract 1 to get the next offline id.
        /// </summary>
        private int GetMinAttachmentIdFor(int coId, int ciId)
        {
            var sourceInstance = GetInstanceBy(coId, ciId);
            var sourceAttachment =
                sourceInstance?.Attachments?.OrderBy(x => x?.Id).FirstOrDefault();
            return Math.Min(sourceAttachment?.Id ?? 0, 0);
        }

        /// <summary>
        /// Link uses the same success handler as duplicate; only the failure status differs.
        /// </summary>
        private ResourceOperationResult FinishedOperationLinkAttachment(IReply reply)
        {
            return FinishedOperationBase(reply, ProcessingOfResponseDuplicateOrLinkAttachmentOk,
                                         ProcessingOfResponseLinkAttachmentFail);
        }

        private int ProcessingOfResponseLinkAttachmentFail(IReply reply)
        {
            return ProcessingOfResponseDuplicateOrLinkAttachmentFail(reply,
                                                                     CustomAttachmentStatuses
                                                                         .LinkedOfflineAndNeedToSaveOnServer);
        }

        /// <summary>
        /// Event adapter: the sender is cast to IReply and the result is discarded.
        /// </summary>
        private void OnFinishedDeleteAttachment(object sender, StatusesNetOperationEventArgs arg)
        {
            FinishedOperationDeleteAttachment((IReply)sender);
        }

        private ResourceOperationResult FinishedOperationDeleteAttachment(IReply reply)
        {
            // No failure handler is passed, so a failed delete leaves the local data unchanged
            // here.
            return FinishedOperationBase(reply, ProcessingOfResponseDeleteAttachmentOk, null);
        }

        /// <summary>
        /// On success the attachment record is deleted from the attachment custom object, and its
        /// entry is removed from the owning instance's list. The deleted id is returned, or -1 when
        /// the request parameters are missing.
        /// </summary>
        private int ProcessingOfResponseDeleteAttachmentOk(IReply reply)
        {
            var coId = GetAttachmentCustomObjectId();
            _replyParams.TryRemove(reply.Id, out var requestData);
            _model.DeleteLocalInstance(coId, (requestData as DeleteAttachment)?.Id ?? -1);
            var instance = GetInstanceBy((requestData as DeleteAttachment)?.CoId ?? -1,
                                         (requestData as DeleteAttachment)?.CiId ?? -1);
            var attachment = instance?.Attachments?.FirstOrDefault(x => x?.Id == (requestData as DeleteAttachment)?.Id);
            if (attachment != null)
            {
                instance.Attachments.Remove(attachment);
                _model.CreateOrUpdateLocalInstance(instance);
            }

            return (requestData as DeleteAttachment)?.Id ?? -1;
        }

        private ResourceOperationResult FinishedOperationCreate(IReply reply)
        {
            return FinishedOperationBase(reply, ProcessingOfResponseCreateOk, ProcessingOfResponseCreateFail);
        }

        /// <summary>
        /// Marks the parsed instance as inserted and copies the creation context from the request:
        /// view, parent and the temporary id as InitialCiId. It then replaces the temporary
        /// instance, stores the result as Synchronized, sends pending dependants and reports the
        /// instance as unlocked. It returns -1 when the body does not parse.
        /// </summary>
        private int ProcessingOfResponseCreateOk(IReply reply)
        {
            var createdInstance = reply.GetParsData<CustomInstanceStandard>();
            if (createdInstance == null)
                return -1;

            createdInstance.Inserted = true;

            Logger.Debug($"{nameof(ProcessingOfResponseCreateOk)}=>start=>" +
                                   $"attachmentsCount=[{createdInstance.Attachments.Count}]");
            _replyParams.TryRemove(reply.Id, out var requestData);
            var createParameters = requestData as CreateOrUpdateInstance;
            if (createParameters != null)
            {
                createdInstance.CreatedViewId = createParameters.CreatedViewId;
                createdInstance.ParentCoId = createParameters.ParentCoId;
                createdInstance.ParentCiId = createParameters.ParentCiId;
                createdInstance.InitialCiId = createParameters.TemporaryInstanceId;
            }
            // Without request parameters both ids are 0, so the temporary lookup and the store use
            // CoId 0.
            var coId = createParameters?.CoId ?? 0;
            var temporaryInstanceId = createParameters?.TemporaryInstanceId ?? 0;
            // This must run before AddLocalInstance, so the stored instance already holds the
            // copied local data; it may also overwrite the creation fields set above with the
            // temporary instance's values.
            ProcessingOfTemporaryInstanceAfterSubmittingOnServer(createdInstance, coId, temporaryInstanceId);
            MarkLastSubmittedInstance(createdInstance);

            AddLocalInstance(coId, createdInstance, CustomInstanceStatuses.Synchronized);
            SentNotSyncResources(coId, createdInstance.CiId);//Вызываем отправку карточек, которые не могли быть созданы из-за блокировки предка.
            // The event carries the server CiId with status Unlocked and the reply's error
            // message, or an empty string.
            RaiseResourceItemAccessStatusChangeEvent(
                new StatusesResourceItemAccessEventArgs(new ResourceOperationResult(
                                                            createdInstance.CiId, ResourceAccess.Unlocked,
                                                            reply.ErrorMessage ?? String.Empty)));

            return createdInstance.CiId;
        }

        private void ProcessingOfTemporaryInstanceAfterSubmittingOnServer(CustomInstance? createdInstance,
                                                                          int coId,
                                                                          int temporaryInstanceId)
        {
            // The temporary instance is read before it is deleted, because its data is copied
            // afterwards; if it was not cached, the created instance keeps only the request
            // values.
            var temporaryInstance = GetInstanceBy(coId, temporaryInstanceId);
            _model.DeleteLocalInstance(coId, temporaryInstanceId);

            if (temporaryInstance == null)
                return;

            CopyLocalAttachmentsIfExist(temporaryInstance, createdInstance);
            CopyLocalFileTypeValuesIfExist(temporaryInstance, createdInstance);
            CopyLocalCommentsIfExist(temporaryInstance, createdInstance);

            // The creation fields exist only on CustomInstanceStandard, so other instance types
            // keep the server values.
            if (createdInstance is not CustomInstanceStandard createdInstanceStandard)
                return;

            createdInstanceStandard.CreatedViewId = temporaryInstance.CreatedViewId;
            createdInstanceStandard.ParentCoId = temporaryInstance.ParentCoId;
            createdInstanceStandard.ParentCiId = temporaryInstance.ParentCiId;
            // A negative temporary id becomes the initial id: temp -7 gives -7, while temp 12 with
            // InitialCiId -3 keeps -3.
            createdInstanceStandard.InitialCiId =
                temporaryInstanceId < 0 ? temporaryInstanceId : temporaryInstance.InitialCiId;
        }

        private void CopyLocalAttachmentsIfExist(CustomInstance? temporaryInstance, CustomInstance? createdInstance)
        {
            // Local attachments are added only when no server attachment has the same file name
            // (string Equals), so the server copy wins on a clash; ToList iterates over a
            // snapshot.
            temporaryInstance?.Attachments?.ToList().ForEach(attachment =>
            {
                if (createdInstance.Attachments.FirstOrDefault(x => x.FileName.Equals(attachment.FileName)) == null)
                {
                    createdInstance.Attachments.Add(attachment);
                }
            });
        }

        private void CopyLocalFileTypeValuesIfExist(CustomInstance temporaryInstance, CustomInstance createdInstance)
        {
            var customFields = _customFieldController.GetCustomFields(temporaryInstance.CoId);
            if ((customFields != null) && customFields.Count > 0)
            {
                // For each File-type field of the temporary instance's custom object, the local
                // value is removed from the created instance and added again. Remove is called
                // with the local object itself, so a server entry is dropped only if it counts as
                // equal to it.
                foreach (var field in customFields.Where(x => x.FieldType == CustomFieldType.File))
                {
                    var localValue =
                        temporaryInstance.DynamicParams.FirstOrDefault(x => x.Id == field.Id);
                    if (localValue != null)
                    {
                        createdInstance.DynamicParams.Remove(localValue);
                        createdInstance.DynamicParams.Add(localValue);
                    }
                }
            }
        }
    }
}
