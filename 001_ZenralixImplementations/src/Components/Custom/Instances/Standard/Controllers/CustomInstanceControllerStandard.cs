/*
 * Sends create, update, action, autocomplete and attachment requests for custom instances to the
 * server and keeps the local model in step with them. Each operation fills a parameter bean, wraps
 * it in request params with an HTTP command and a freshly built parser, and hands it to
 * _netManager. Blocking variants wait on PerformRequestAsync and pass the reply to a matching
 * FinishedOperation handler. Non-blocking variants use PerformRequest and subscribe to the reply's
 * FinishedEvent. Most operations first store the bean in _replyParams under the reply Id, which is
 * how the finish handlers recover what was sent for a given reply.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Globals;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Controllers
{
    public partial class CustomInstanceControllerStandard : ICustomInstanceControllerCrUDExt, ISubmittedCustomInstancesManager
    {
        public void DeleteInstance(int coId, int ciId)
        {
            // Excluded models are deleted from local storage at once; all others are only marked
            // Deleting through SetStates, so the server round trip decides the final removal.
            if (IsModelExcluded(coId)) _model.DeleteLocalInstance(coId, ciId);
            else SetStates(coId, ciId, CustomInstanceStatuses.Deleting, true);
            // Runs on both branches, so references to the deleted record are cleared even when the
            // instance stays locally in the Deleting state.
            RemoveRecordFromRefValues(coId, ciId);
        }

        /// <summary>
        /// Uses the instance object passed in rather than looking it up, and always sends
        /// ParentFieldId as -1.
        /// </summary>
        public ResourceOperationResult UpdateInstanceSync(CustomInstance instance, int parentCoId, int parentCiId)
        {
            // The timestamp is refreshed before Date is computed, so the Date sent reflects this
            // update; a LastModificationTime of zero or less sends a null Date.
            UpdateLastModificationTime(instance);
            
            var updateInstanceParams = new CreateOrUpdateInstance()
            {
                CoId = instance.CoId,
                CiId = instance.CiId,
                ParentCiId = parentCiId,
                ParentCoId = parentCoId,
                ParentFieldId = -1,
                DynamicParams = ConvertToRequestDynamicParam(instance.CoId, instance.DynamicParams),
                Date = instance.LastModificationTime > 0
                    ? instance.LastModificationTime.ToDateTime().ToZenralixFormatString()
                    : null
            };

            // The Updating status is set before the request is built, so the instance already
            // shows as updating while the call blocks.
            SetUpdatingStatus(instance);

            var requestParams = _requestParamsData.Create();
            requestParams.HttpCommand = HttpCommandInstanceUpdate;
            requestParams.Parser = _requestParserBuilder.Build();
            requestParams.AddHttpParams(HttpParams, updateInstanceParams);

            var result = _netManager.PerformRequestAsync(requestParams);

            // Blocks the calling thread until the reply arrives.
            result.Wait();

            // The bean is stored before FinishedOperationUpdate runs so the handler can find it by
            // reply Id; TryAdd leaves an existing entry with the same Id untouched.
            _replyParams.TryAdd(result.Result.Id, updateInstanceParams);

            return FinishedOperationUpdate(result.Result);
        }

        /// <summary>
        /// Non-blocking update looked up by ids. When no local instance is found, the request
        /// carries only the four ids, with no Date and no DynamicParams, and no status is changed.
        /// </summary>
        public void UpdateInstance(int ciId, int coId, int parentCoId = 0, int parentCiId = 0)
        {
            var updateInstanceParams = new CreateOrUpdateInstance { CoId = coId, CiId = ciId, ParentCiId = parentCiId, ParentCoId = parentCoId };
            var instance = GetInstanceBy(coId, ciId);
            if (instance != null)
            {
                // Same order as the blocking overloads: timestamp, then Date, then status, then
                // the field values taken from the instance.
                UpdateLastModificationTime(instance);

                updateInstanceParams.Date = instance.LastModificationTime > 0
                    ? instance.LastModificationTime.ToDateTime().ToZenralixFormatString()
                    : null;
                
                SetUpdatingStatus(instance);

                updateInstanceParams.DynamicParams =
                    ConvertToRequestDynamicParam(coId, instance.DynamicParams);
            }

            // Формируем данные для запроса
            var requestParams = _requestParamsData.Create();
            // Every request in this class is built the same way: command, a new parser per
            // request, then the bean added under HttpParams.
            requestParams.HttpCommand = HttpCommandInstanceUpdate;
            requestParams.Parser = _requestParserBuilder.Build();
            requestParams.AddHttpParams(HttpParams, updateInstanceParams);

            // Выполняем запрос на сервер
            var result = _netManager.PerformRequest(requestParams);
            // The bean is registered before subscribing, so OnFinishedUpdate can look it up when
            // the reply completes.
            _replyParams.TryAdd(result.Id, updateInstanceParams);
            result.FinishedEvent += OnFinishedUpdate;
        }

        /// <summary>
        /// Blocking twin of the id-based UpdateInstance; both send the same bean and differ only in
        /// waiting and in handing the reply to FinishedOperationUpdate.
        /// </summary>
        public ResourceOperationResult UpdateInstanceSync(int ciId, int coId, int parentCoId = 0, int parentCiId = 0)
        {
            var updateInstanceParams = new CreateOrUpdateInstance { CoId = coId, CiId = ciId, ParentCiId = parentCiId, ParentCoId = parentCoId };
            var instance = GetInstanceBy(coId, ciId);
            if (instance != null)
            {
                UpdateLastModificationTime(instance);

                updateInstanceParams.Date = instance.LastModificationTime > 0
                    ? instance.LastModificationTime.ToDateTime().ToZenralixFormatString()
                    : null;
                
                SetUpdatingStatus(instance);

                updateInstanceParams.DynamicParams =
                    ConvertToRequestDynamicParam(coId, instance.DynamicParams);
            }

            // Формируем данные для запроса
            var requestParams = _requestParamsData.Create();
            requestParams.HttpCommand = HttpCommandInstanceUpdate;
            requestParams.Parser = _requestParserBuilder.Build();
            requestParams.AddHttpParams(HttpParams, updateInstanceParams);

            // Выполняем запрос на сервер
            var result = _netManager.PerformRequestAsync(requestParams);
            result.Wait();
            _replyParams.TryAdd(result.Result.Id, updateInstanceParams);
            return FinishedOperationUpdate(result.Result);
        }

        /// <summary>
        /// Update driven by caller-supplied field values instead of the stored ones, with a request
        /// priority. Unlike the other update overloads it does not set the Updating status on the
        /// local instance.
        /// </summary>
        public ResourceOperationResult UpdateInstanceSync(int ciId, int coId, IList<CustomFieldValueHolder> fields,
            int parentCoId, int parentCiId, ResourcePriority priority)
        {
            // Builds a log line such as "id: 5, value: …, visibleValue: A" per field; null values
            // become empty strings and a null list yields an empty bracket pair.
            var text = string.Join(", ", fields?.Select(
                x =>
                    $"id: {x.DynParamId}, value: {Stringify(x.FieldValue ?? string.Empty)}, " +
                    $"visibleValue: {x.FieldVisibleValue ?? string.Empty}"
            ).ToArray() ?? new string[] { });
            
            Logger.Trace($"UpdateInstanceSyncWith dyn params ciId: {ciId}, " +
                         $"coId: {coId}, parentCoId: {parentCoId}, parentCiId: {parentCiId}, fields: [{text}]");
            
            // Field values come from the caller first; a null list is converted as an empty list
            // so the bean always has DynamicParams.
            var updateInstanceParams = new CreateOrUpdateInstance
            {
                CoId = coId, CiId = ciId, ParentCiId = parentCiId, ParentCoId = parentCoId,
                DynamicParams = ConvertToRequestDynamicParam(fields ?? new List<CustomFieldValueHolder>())
            };

            var instance = GetInstanceBy(coId, ciId);
            if (instance != null)
            {
                UpdateLastModificationTime(instance);

                updateInstanceParams.Date = instance.LastModificationTime > 0
                    ? instance.LastModificationTime.ToDateTime().ToZenralixFormatString()
                    : null;

                // Only when no fields were passed and the instance exists locally are the stored
                // field values sent instead of the empty conversion.
                if (fields == null)
                    updateInstanceParams.DynamicParams =
                        ConvertToRequestDynamicParam(coId, instance.DynamicParams);
            }

            // Формируем данные для запроса
            var requestParams = _requestParamsData.Create();
            requestParams.HttpCommand = HttpCommandInstanceUpdate;
            requestParams.Parser = _requestParserBuilder.Build();
            // The cast keeps the numeric value, so ResourcePriority and RequestPriority must share
            // the same underlying values.
            requestParams.Priority = (RequestPriority)priority;
            requestParams.AddHttpParams(HttpParams, updateInstanceParams);

            // Выполняем запрос на сервер
            var result = _netManager.PerformRequestAsync(requestParams);
            result.Wait();
            _replyParams.TryAdd(result.Result.Id, updateInstanceParams);
            // Uses a different finish handler from the other updates, matching the input-driven
            // field values.
            return FinishedUpdateWithInputDynParams(result.Result);
        }

        /// <summary>
        /// Executes a server-side action on an instance and blocks for its CustomActionResult.
        /// </summary>
        public CustomActionResult ActionExecutionSync(InstanceActionExecution requestData)
        {
            // Caller-supplied DynamicParams are kept as they are; only when none were given and
            // CiId is set are the local instance's stored values filled in.
            if (requestData.DynamicParams == null)
            {
                var instance = requestData.CiId == null ? null :
                    GetInstanceBy(requestData.CoId, (int) requestData.CiId);
                if (instance != null)
                {
                    requestData.DynamicParams = ConvertToRequestDynamicParam(
                        requestData.CoId, instance.DynamicParams);
                }
            }

            // Runs before the bean is added to the request, so anything it sets on requestData is
            // part of what gets sent.
            SetCreateCoordsIfNeed(requestData);

            // Формируем данные для запроса
            var requestParams = _requestParamsData.Create();
            requestParams.HttpCommand = HttpCommandInstanceAction;
            requestParams.Parser = _requestParserBuilder.Build();
            requestParams.AddHttpParams(HttpParams, requestData);

            // Выполняем запрос на сервер
            var result = _netManager.PerformRequestAsync(requestParams);
            result.Wait();
            _replyParams.TryAdd(result.Result.Id, requestData);
            return FinishedOperationActionExecution(result.Result);
        }

        /// <summary>
        /// Creates an instance on the server and blocks for the result; a null instance returns id
        /// -1 with NotFound without any request.
        /// </summary>
        public ResourceOperationResult CreateInstanceSync(CustomInstance instance,
            int parentCoId, int parentCiId, int parentFieldId, int createdViewId)
        {
            Logger.Debug($"CreateInstanceSync: ciId={instance?.CiId}, coId={instance?.CoId}, " +
                         $"createdViewId={createdViewId}, parentCoId={parentCoId}, parentCiId={parentCiId}, " +
                         $"parentFieldId={parentFieldId}");
            if (instance == null)
                return new ResourceOperationResult(-1, ResourceAccess.NotFound);
            
            // If a local copy exists, the given parent and view values are written into it first
            // and the copy is saved again.
            var local = _model.GetLocalInstanceBy(instance.CoId, instance.CiId);
            if (local != null)
            {
                // Overrides apply only for positive ids, except ParentCiId, which is taken
                // whenever it is nonzero, so negative parent ids are also stored.
                if (local is CustomInstanceStandard localStandard)
                {
                    if (createdViewId > 0)
                        localStandard.CreatedViewId = createdViewId;
                    if (parentCoId > 0)
                        localStandard.ParentCoId = parentCoId;
                    if (parentCiId != 0)
                        localStandard.ParentCiId = parentCiId;
                    if (parentFieldId > 0)
                        localStandard.ParentFieldId = parentFieldId;
                }
                _model.CreateOrUpdateLocalInstance(local);

                // Listeners are told the instance was Found before the server call is made.
                RaiseResourceItemAccessStatusChangeEvent(new StatusesResourceItemAccessEventArgs(
                    new ResourceOperationResult(instance.CiId, ResourceAccess.Found)));
            }

            // Each parent and view value uses the argument when it passes the same check as above,
            // otherwise the instance's own value; the current CiId is sent both as CiId and as
            // TemporaryInstanceId.
            var createInstanceParams = new CreateOrUpdateInstance
            {
                CiId = instance.CiId,
                CoId = instance.CoId,
                DynamicParams = ConvertToRequestDynamicParam(instance.CoId, instance.DynamicParams),
                ParentCiId = (parentCiId != 0) ? parentCiId : instance.ParentCiId,
                ParentCoId = (parentCoId > 0) ? parentCoId : instance.ParentCoId,
                ParentFieldId = (parentFieldId > 0) ? parentFieldId : instance.ParentFieldId,
                TemporaryInstanceId = instance.CiId,
                CreatedViewId = (createdViewId > 0) ? createdViewId : instance.CreatedViewId,
                Date = instance.LastModificationTime > 0
                    ? instance.LastModificationTime.ToDateTime().ToZenralixFormatString()
                    : null
            };
            Logger.Debug($"CreateInstanceSync=> attachmentsCount=[{instance.Attachments?.Count}]");
            // Формируем данные для запроса
            var requestParams = _requestParamsData.Create();
            requestParams.HttpCommand = HttpCommandInstanceCreate;
            requestParams.Parser = _requestParserBuilder.Build();
            requestParams.AddHttpParams(HttpParams, createInstanceParams);

            // Выполняем запрос на сервер
            var result = _netManager.PerformRequestAsync(requestParams);
            result.Wait();
            _replyParams.TryAdd(result.Result.Id, createInstanceParams);
            return FinishedOperationCreate(result.Result);
        }

        /// <summary>
        /// Creates an instance that exists only locally and returns it.
        /// </summary>
        public CustomInstance CreateLocalInstance(int coId, int createdViewId, int parentCoId,
            int parentCiId, bool saveToDb)
        {
            // The model creates and possibly stores the base record; the standard-specific fields
            // are set afterwards and the record is saved once more.
            var instance = _model.CreateLocalInstance(coId, saveToDb);
            
            if (instance is CustomInstanceStandard standardInstance)
            {
                standardInstance.CreatedViewId = createdViewId;
                standardInstance.ParentCoId = parentCoId;
                standardInstance.ParentCiId = parentCiId;

                // Dynamic params are built from the new instance's Id, so they can only be
                // constructed after the model has created it.
                standardInstance.DynamicParams = ConstructDynParams(instance.Id, coId, saveToDb);
            }

            // Non-standard instances are saved unchanged, without parent, view or dynamic params.
            _model.CreateOrUpdateLocalInstance(instance);

            return instance;
        }

        /// <summary>
        /// Blocking autocomplete lookup for a reference field, paged by offset and limit.
        /// </summary>
        public IList<CustomReferenceInstance> GetAutocompleteInstancesSync(int coId, int ciId,
            IList<IAutocompleteDynamicParam> dynamicParams, int fieldId, int referenceCoId,
            int referenceViewId, string input, int offset, int limit)
        {
            Logger.Debug(
                $"GetAutocompleteInstancesSync: coId {coId}, ciId {ciId}, " +
                $"fieldId {fieldId}, input {input}, offset {offset}, limit {limit}");
            
            var autocompleteParams = new GetAutocomplete
            {
                CoId = coId, CiId = ciId, FieldId = fieldId, Input = input,
                Offset = offset, Limit = limit,
                ReferenceCoId = referenceCoId, ReferenceViewId = referenceViewId,
                DynamicParams = dynamicParams
            };
            
            // A null list is only logged; the request is still sent with null DynamicParams.
            if (dynamicParams == null)
                Logger.Error("dynamic params is null");

            // Формируем данные для запроса
            var requestParams = _requestParamsData.Create();
            requestParams.HttpCommand = HttpCommandInstanceFieldsAutocomplete;
            requestParams.Parser = _requestParserBuilder.Build();
            requestParams.AddHttpParams(HttpParams, autocompleteParams);

            // Выполняем запрос на сервер
            var result = _netManager.PerformRequestAsync(requestParams);
            result.Wait();
            // No bean is stored in _replyParams here; the handler works from the reply alone.
            return FinishedOperationAutocomplete(result.Result);
        }

        /// <summary>
        /// Adds an attachment that exists only on the device to the instance, giving it a negative
        /// id.
        /// </summary>
        public void CreateNotSyncedAttachment(CustomInstance? instance, AttachmentInfo attachmentInfo)
        {
            // New id is one below the smallest existing id capped at zero: ids {3, -2} give -2 and
            // a new id of -3; ids {3, 7} give 0 and a new id of -1; no attachments give -1.
            var minId = Math.Min(instance?.Attachments?.OrderBy(x => x?.Id)?.FirstOrDefault()?.Id ?? 0, 0);
            var attachment = new CustomAttachmentStandard(attachmentInfo.FileName, CustomAttachmentStatuses.None,
                attachmentInfo.Latitude, attachmentInfo.Longitude, attachmentInfo.Altitude, attachmentInfo.CreatedAt,
                attachmentInfo.CreatedBy, minId - 1, attachmentInfo.ExifData);
            // The attachment is built before this check, but nothing is added or saved when the
            // instance or its attachment list is null.
            if (instance?.Attachments == null)
                return;
            instance.Attachments.Add(attachment);
            _model.CreateOrUpdateLocalInstance(instance);
        }

        /// <summary>
        /// Non-blocking attachment creation that chooses between local-only storage and an
        /// immediate upload.
        /// </summary>
        public void CreateAttachment(int coId, int ciId, AttachmentInfo attachmentInfo, int fieldId,
            bool isFileField)
        {
            Logger.Debug($"CreateAttachment: coId {coId}, ciId {ciId}, " +
                         $"attachmentName {attachmentInfo.FileName}, fieldId {fieldId} isFileField {isFileField}");
            var instance = GetInstanceBy(coId, ciId);
            // A locally found instance supplies its own CiId, which then drives both the bean and
            // the offline check below.
            ciId = instance?.CiId ?? ciId;
            var createAttachmentsParams = new CreateAttachments
            {
                AttachmentInfo = attachmentInfo,
                CoId = coId,
                CiId = ciId,
                FieldId = fieldId,
                IsFileField = isFileField,
                DynamicParams = CreateLocalAttachment(coId, ciId, fieldId, attachmentInfo)
            };

            // Negative ids, unknown instances and instances not yet inserted on the server go
            // offline; CreateLocalAttachment has already run while the bean was built, so the
            // local record exists on both paths.
            if ((ciId < 0) || (instance == null || !instance.Inserted))
            {
                Logger.Debug("Perform CreateOfflineAttachment");
                CreateOfflineAttachment(createAttachmentsParams);
            }
            else
            {
                var requestParams = _requestParamsData.Create();
                requestParams.HttpCommand = HttpCommandInstanceCreateAttachments;
                requestParams.Parser = _requestParserBuilder.Build();
                requestParams.AddHttpParams(HttpParams, createAttachmentsParams);
                
                var result = _netManager.PerformRequest(requestParams);
                _replyParams.TryAdd(result.Id, createAttachmentsParams);
                result.FinishedEvent += OnFinishedCreateAttachment;
            }
        }

        /// <summary>
        /// Blocking version of CreateAttachment; localCreate forces the offline path even for an
        /// inserted instance.
        /// </summary>
        public ResourceOperationResult CreateAttachmentSync(int coId, int ciId, AttachmentInfo attachmentInfo,
            int fieldId, bool isFileField, bool localCreate = false)
        {
            Logger.Debug($"CreateAttachmentSync: coId {coId}, ciId {ciId}, " +
                         $"attachmentName {attachmentInfo.FileName}, fieldId {fieldId}, isFileField {isFileField}," +
                         $"localCreate {localCreate}");
            var instance = GetInstanceBy(coId, ciId);
            ciId = instance?.CiId ?? ciId;
            var createAttachmentsParams = new CreateAttachments
            {
                AttachmentInfo = attachmentInfo,
                CoId = coId,
                CiId = ciId,
                FieldId = fieldId,
                IsFileField = isFileField,
                DynamicParams = CreateLocalAttachment(coId, ciId, fieldId, attachmentInfo)
            };

            if ((ciId < 0) || localCreate || instance == null || !instance.Inserted)
            {
                Logger.Debug("Perform CreateOfflineAttachment");
                // The offline path returns the id produced by CreateOfflineAttachment with
                // NotUploaded, and no network request is made.
                return new ResourceOperationResult(CreateOfflineAttachment(createAttachmentsParams),
                    ResourceAccess.NotUploaded);
            }
            else
            {
                var requestParams = _requestParamsData.Create();
                requestParams.HttpCommand = HttpCommandInstanceCreateAttachments;
                requestParams.Parser = _requestParserBuilder.Build();
                requestParams.AddHttpParams(HttpParams, createAttachmentsParams);
                Logger.Debug("CreateAttachmentSync=>FileName=[" + attachmentInfo.FileName + "]");
                var send = _netManager.PerformRequestAsync(requestParams);
                send.Wait();
                _replyParams.TryAdd(send.Result.Id, createAttachmentsParams);
                // The uploaded path returns whatever FinishedOperationCreateAttachment builds from
                // the reply.
                return FinishedOperationCreateAttachment(send.Result);
            }
        }

        /// <summary>
        /// Asks the server to duplicate an existing attachment into a field and blocks for the
        /// result.
        /// </summary>
        public ResourceOperationResult DuplicateAttachmentSync(int coId, int ciId, int attachmentId, int fieldId)
        {
            Logger.Trace($"DuplicateAttachmentSync: coId {coId}, ciId {ciId}, attachmentId {attachmentId}" +
                         $"fieldId {fieldId}");
            // Only a negative ciId is looked up locally and replaced by the instance's CiId; a
            // missing instance keeps the negative value.
            if (ciId < 0)
                ciId = GetInstanceBy(coId, ciId)?.CiId ?? ciId;
            var duplicateAttachmentsParams = new DuplicateOrLinkAttachments
            {
                CoId = coId,
                CiId = ciId,
                AttachmentId = attachmentId,
                FieldId = fieldId
            };
            var requestParams = _requestParamsData.Create();
            requestParams.HttpCommand = HttpCommandInstanceDuplicateAttachments;
            requestParams.Parser = _requestParserBuilder.Build();
            requestParams.AddHttpParams(HttpParams, duplicateAttachmentsParams);
            
            var result = _netManager.PerformRequestAsync(requestParams);
            result.Wait();
            _replyParams.TryAdd(result.Result.Id, duplicateAttachmentsParams);
            return FinishedOperationDuplicateAttachment(result.Result);
        }

        /// <summary>
        /// Same flow as DuplicateAttachmentSync with the link command; fieldId defaults to 0.
        /// </summary>
        public ResourceOperationResult LinkAttachmentSync(int coId, int ciId, int attachmentId, int fieldId = 0)
        {
            Logger.Trace($"LinkAttachmentSync: coId {coId}, ciId {ciId}, attachmentId {attachmentId}" +
                         $"fieldId {fieldId}");
            if (ciId < 0)
                ciId = GetInstanceBy(coId, ciId)?.CiId ?? ciId;
            var linkAttachmentsParams = new DuplicateOrLinkAttachments
            {
                CoId = coId,
                CiId = ciId,
                AttachmentId = attachmentId,
                FieldId = fieldId
            };
            var requestParams = _requestParamsData.Create();
            requestParams.HttpCommand = HttpCommandInstanceLinkAttachments;
            requestParams.Parser = _requestParserBuilder.Build();
            requestParams.AddHttpParams(HttpParams, linkAttachmentsParams);
            
            var result = _netManager.PerformRequestAsync(requestParams);
            result.Wait();
            _replyParams.TryAdd(result.Result.Id, linkAttachmentsParams);
            return FinishedOperationLinkAttachment(result.Result);
        }
        /// <summary>
        /// Non-blocking delete that marks the attachment locally first and lets
        /// OnFinishedDeleteAttachment handle the reply.
        /// </summary>
        public void DeleteAttachment(int id, int coId, int ciId)
        {
            // помечаем аттачмент который надо удалить
            var existingAttachment = GetInstanceBy(coId, ciId)?.Attachments?.FirstOrDefault(x => x?.Id == id);
            // Status changes only if the owning instance is found and holds an attachment with
            // this id.
            if (existingAttachment != null)
            {
                _model.SetAttachmentStatus(existingAttachment,
                    CustomAttachmentStatuses.Deleting);
            }

            // The attachment may also be stored as its own instance under the attachment custom
            // object, with its id used as ciId; that record is marked Deleting too.
            var coIdAttch = GetAttachmentCustomObjectId();
            var instance = GetInstanceBy(coIdAttch, id);
            if (instance != null)
                SetDeletingStatus(coIdAttch, id);

            // The request is sent whether or not either local record was found.
            var deleteAttachmentsParams = new DeleteAttachment
            {
                Id = id,
                CoId = coId,
                CiId = ciId
            };
            var requestParams = _requestParamsData.Create();
            requestParams.HttpCommand = HttpCommandInstanceDeleteAttachments;
            requestParams.Parser = _requestParserBuilder.Build();
            requestParams.AddHttpParams(HttpParams, deleteAttachmentsParams);
            var result = _netManager.PerformRequest(requestParams);
            _replyParams.TryAdd(result.Id, deleteAttachmentsParams);
            result.FinishedEvent += OnFinishedDeleteAttachment;
        }
    }
}
