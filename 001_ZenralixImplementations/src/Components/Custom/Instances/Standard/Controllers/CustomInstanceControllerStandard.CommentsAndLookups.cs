/*
 * Carries out comment, attachment-deletion, lookup, global-action, nearby-search and field-value
 * operations on custom instances. Most network methods fill a request bean, create request params
 * with an HTTP command and a fresh parser, and add HttpParams. They then run the request through
 * _netManager and block with Wait before a FinishedOperation method turns the reply into the
 * result. Several of them first store the request in _replyParams under the reply or task id.
 * Negative ids mark local records the server has not yet received, and such records are handled
 * locally or offline instead of being sent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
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
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Controllers {
	/// <summary>
	/// Стандартная реализация контроллера.
	/// </summary>
	public partial class CustomInstanceControllerStandard: ICustomInstanceControllerCrUDExt {

		/// <summary>
		/// Выполняет синхронный запрос на удаление вложений
		/// </summary>
		public ResourceOperationResult DeleteAttachmentSync(int id, int coId, int ciId) {
			Logger.Debug($"DeleteAttachmentSync: id {id}, coId {coId}, ciId {ciId}");
			var instance = GetInstanceBy(coId, ciId);
			var attachment = instance?.Attachments?.FirstOrDefault(x => x.Id == id);
			if (attachment != null) {
				// An attachment that never reached the server (WAITING_FOR_SYNCHRONIZATION status
				// or negative id) is removed from the instance and the instance is saved locally.
				// The method then returns id -1 with OK without any request, while any other
				// attachment is marked WAITING_FOR_DELETION and the deletion is sent.
				if (attachment.Status == CustomAttachmentStatuses.WAITING_FOR_SYNCHRONIZATION || attachment.Id < 0) {
					instance.Attachments.Remove(attachment);
					_model.CreateOrUpdateLocalInstance(instance);
					return new ResourceOperationResult(-1, ResourceAccess.OK);
				}
				_model.SetAttachmentStatus(attachment, CustomAttachmentStatuses.WAITING_FOR_DELETION);
			}
			// The attachment id is also looked up as a ciId of the attachment custom object, and
			// when that local instance exists it is marked as deleting before the request runs.
			var attachmentsCoId = GetAttachmentCustomObjectId();
			var attachmentsInstance = GetInstanceBy(attachmentsCoId, id);
			if (attachmentsInstance != null) {
				SetDeletingStatus(attachmentsCoId, id);
			}
			var request = new DeleteAttachment() {Id = id, CoId = coId, CiId = ciId};
			var requestParams = _requestParamsData.Create();
			requestParams.HttpCommand = HttpCommandInstanceDeleteAttachments;
			requestParams.Parser = _requestParserBuilder.Build();
			requestParams.AddHttpParams(HttpParams, request);
			var task = _netManager.PerformRequestAsync(requestParams);
			// Wait blocks the calling thread until the reply arrives, and task.Result is that
			// reply.
			task.Wait();
			// The request is stored under the reply id before the reply is processed, pairing the
			// two.
			_replyParams.TryAdd(task.Result.Id, request);
			return FinishedOperationDeleteAttachment(task.Result);
		}

		/// <summary>
		/// Выполняет запрос на создание комментариев
		/// </summary>
		public void CreateComments(int coId, int ciId, string comment, int fieldId) {
			Logger.Debug($"CreateComments: coId '{coId}', ciId '{ciId}', "
			             + $"comment '{comment}', fieldId '{fieldId}'");
			// A negative ciId is a local instance id, and the instance's server CiId replaces it
			// when the instance is found. For example, local -3 whose instance has CiId 42 becomes
			// 42, while a missing instance leaves -3.
			if (ciId < 0) {
				ciId = GetInstanceBy(coId, ciId)?.CiId ?? ciId;
			}
			var request = new CreateComments() { CoId = coId, CiId = ciId, FieldId = fieldId, Text = comment };
			// If the id is still negative, the comment is stored locally with WAITING_FOR_CREATION
			// status and nothing is sent.
			if (ciId < 0) {
				CreateOfflineComment(request, CustomCommentStatuses.WAITING_FOR_CREATION);
				return;
			}
			var requestParams = _requestParamsData.Create();
			requestParams.HttpCommand = HttpCommandInstanceCreateComments;
			requestParams.Parser = _requestParserBuilder.Build();
			requestParams.AddHttpParams(HttpParams, request);
			// PerformRequest returns its task without waiting, so the request is keyed by task id
			// and the outcome is handled later by OnFinishedCreateComments.
			var task = _netManager.PerformRequest(requestParams);
			_replyParams.TryAdd(task.Id, request);
			task.FinishedEvent += OnFinishedCreateComments;
		}

		/// <summary>
		/// Выполняет синхронный запрос на создание комментариев
		/// </summary>
		public ResourceOperationResult CreateCommentsSync(int coId, int ciId, string comment, int fieldId) {
			Logger.Debug($"CreateCommentsSync: coId '{coId}', ciId '{ciId}', "
			             + $"comment '{comment}', fieldId '{fieldId}'");
			if (ciId < 0) {
				ciId = GetInstanceBy(coId, ciId)?.CiId ?? ciId;
			}
			var request = new CreateComments() { CoId = coId, CiId = ciId, FieldId = fieldId, Text = comment };
			if (ciId < 0) {
				// Offline storage yields the local comment id, which is returned with
				// OperationOffline status instead of a server result.
				return new ResourceOperationResult(CreateOfflineComment(request, CustomCommentStatuses.WAITING_FOR_CREATION), ResourceAccess.OperationOffline);
			}
			var requestParams = _requestParamsData.Create();
			requestParams.HttpCommand = HttpCommandInstanceCreateComments;
			requestParams.Parser = _requestParserBuilder.Build();
			requestParams.AddHttpParams(HttpParams, request);
			var task = _netManager.PerformRequestAsync(requestParams);
			task.Wait();
			_replyParams.TryAdd(task.Result.Id, request);
			return FinishedOperationCreateComments(task.Result);
		}

		/// <summary>
		/// Выполняет запрос на получения данных поля-справочника
		/// </summary>
		public IReferenceDynamicParam GetReferenceFieldSync(int coId, int resourceId, int fieldId) {
			// Nothing is stored in _replyParams, so the reply alone is passed to
			// FinishedOperationFieldsReference.
			Logger.Debug($"GetReferenceFieldSync: coId {coId}, fieldId {fieldId}");
			var request = new GetReferenceFields() { CoId = coId,  ResourceId = resourceId, FieldId = fieldId };
			var requestParams = _requestParamsData.Create();
			requestParams.HttpCommand = HttpCommandInstanceFieldsReference;
			requestParams.Parser = _requestParserBuilder.Build();
			requestParams.AddHttpParams(HttpParams, request);
			var task = _netManager.PerformRequestAsync(requestParams);
			task.Wait();
			return FinishedOperationFieldsReference(task.Result);
		}

		/// <summary>
		/// Выполняет запрос на получения данных поля-журнала
		/// </summary>
		public IList<IJournalDynamicParam> GetJournalFieldSync(int coId, int ciId, int fieldId) {
			var request = new GetJournalFieldMessages() { CoId = coId, CiId = ciId, FieldId = fieldId };
			var requestParams = _requestParamsData.Create();
			requestParams.HttpCommand = HttpCommandInstanceFieldsJournal;
			requestParams.Parser = _requestParserBuilder.Build();
			requestParams.AddHttpParams(HttpParams, request);
			var task = _netManager.PerformRequestAsync(requestParams);
			task.Wait();
			// The request travels with the reply directly to the handler instead of through
			// _replyParams.
			return FinishedOperationMessagesJournal(task.Result, request);
		}

		/// <summary>
		/// Метод очистки не синхронизированных локальных данных
		/// </summary>
		public void DeleteNotSyncInstance(int coId, int ciId) {
			_model.DeleteNotSyncLocalInstance(coId, ciId);
		}

		/// <summary>
		/// Finds instances near a point within 1.5 times rad. It uses the instances' own position
		/// fields when the object has them, and otherwise uses attachment instances, mapping each
		/// one back to its owning instance.
		/// </summary>
		public IList<CustomInstance> GetNearestInstancesBy(int coId, double lat, double lon, double alt, double rad) {
			var nearestInstances = new List<CustomInstance>();
			//1.Определить версию движка
			var customFields = _customFieldController.GetCustomFields(coId);
			var coEngine = GetCoEngine();
			// Engine versions below 2 use the sys_position_* aliases, and later ones use p_lat,
			// p_lon and p_alt. For example, engine 1 looks for sys_position_lat.
			var latitudeAlias = coEngine < 2 ? "sys_position_lat" : "p_lat";
			var longitudeAlias = coEngine < 2 ? "sys_position_long" : "p_lon";
			var altitudeAlias = coEngine < 2 ? "sys_position_alt" : "p_alt";
			var latitudeFieldId = customFields?.FirstOrDefault(x => x.Alias == latitudeAlias)?.Id;
			var longitudeFieldId = customFields?.FirstOrDefault(x => x.Alias == longitudeAlias)?.Id;
			var altitudeFieldId = customFields?.FirstOrDefault(x => x.Alias == altitudeAlias)?.Id;
			//1.2 Определить по какой группе полей выполнять фильтрацию(есть поля позициьионирования или вложения)
			if (latitudeFieldId != null && longitudeFieldId != null && altitudeFieldId != null) {
				var localInstances = GetInstancesBy(coId);
				// When no instances are loaded for coId, the local instance ids are passed in
				// ascending order to SyncInstancesForSync with SyncInstancesLimit. The instances
				// are then read again, falling back to the model's local copies.
				if (localInstances == null) {
					var instances = _model.GetLocalInstancesBy(coId).Select(x => x.Id).ToList();
					SyncInstancesForSync(instances.OrderBy(x => x).ToList(), coId, SyncInstancesLimit);
					localInstances = GetInstancesBy(coId) ?? _model.GetLocalInstancesBy(coId);
				}
				// The ToList copy is iterated, and each instance is read through the same
				// engine-dependent aliases.
				localInstances?.ToList().ForEach(instance => {
					var checkLat = GetDoubleValueFromDynamicBy(instance, latitudeAlias);
					var checkLon = GetDoubleValueFromDynamicBy(instance, longitudeAlias);
					var checkAlt = GetDoubleValueFromDynamicBy(instance, altitudeAlias);
					// DeterminingDistances takes longitude before latitude for both points.
					var currentRad = PositioningExtension.DeterminingDistances(lon, lat, alt, checkLon, checkLat, checkAlt);
					// The match uses a tolerance of 1.5 times rad, so with rad 100 any instance at
					// a distance of 150 or less is included.
					if (currentRad <= 1.5 * rad) {
						nearestInstances.Add(instance);
					}
				});
				return nearestInstances;
			}
			//Определить есть ли синхронизированная группа вложенией
			var attachments = _model.GetAttachmentsBy(coId);
			// An object with neither position fields nor local attachments yields an empty list.
			if (attachments.Count == 0) {
				return nearestInstances;
			}
			var attachmentsIds = attachments.Select(x => x.Id).ToList();
			var attachmentsCoId = GetAttachmentCustomObjectId();
			// Attachment ids are used as ciIds of the attachment custom object, whose instances
			// carry the same position aliases.
			var instancesAndAttachments = GetSpecifiedInstances(attachmentsIds, attachmentsCoId);
			// This is the same load-sync-reload sequence as the direct branch, applied to the
			// attachment instances.
			if (instancesAndAttachments == null) {
				SyncInstancesForSync(attachmentsIds.OrderBy(x => x).ToList(), attachmentsCoId, SyncInstancesLimit);
				instancesAndAttachments = GetSpecifiedInstances(attachmentsIds, attachmentsCoId) ??
				                         _model.GetSpecifiedLocalInstances(attachmentsIds, attachmentsCoId);
			}
			instancesAndAttachments?.ToList().ForEach(instance => {
				var checkLat = GetDoubleValueFromDynamicBy(instance, latitudeAlias);
				var checkLon = GetDoubleValueFromDynamicBy(instance, longitudeAlias);
				var checkAlt = GetDoubleValueFromDynamicBy(instance, altitudeAlias);
				var currentRad = PositioningExtension.DeterminingDistances(lon, lat, alt, checkLon, checkLat, checkAlt);
				if (currentRad <= 1.5 * rad) {
					// A matching attachment instance is mapped back to its owning instance through
					// the attachment's CiId; when no attachment matches, ciId 0 is used and an
					// owning instance that is not found is skipped.
					var ciId = attachments.FirstOrDefault(x => x.Id == instance.Id)?.CiId ?? 0;
					var instances = GetInstanceBy(coId, ciId);
					if (instances != null) {
						nearestInstances.Add(instances);
					}
				}
			});
			return nearestInstances;
		}

		/// <summary>
		/// Возвращает локальные вложениея, связанные с объектом и ожидающие синхронизации
		/// </summary>
		public IList<CustomAttachment> GetNeedSyncAttachments(int coId) {
			// Delegates to the model, which selects attachments of coId awaiting synchronization.
			return _model.GetNeedSyncAttachments(coId);
		}

		/// <summary>
		/// Удаление локально сохраненных вложений
		/// </summary>
		public void DeleteLocalAttachments(int coId, int ciId) {
			// Only attachments with WAITING_FOR_SYNCHRONIZATION status are removed for this
			// instance.
			_model.DeleteAttachmentsBy(coId, ciId, CustomAttachmentStatuses.WAITING_FOR_SYNCHRONIZATION);
		}

		/// <summary>
		/// Отвязывает несинхронизированные вложения от объекта
		/// </summary>
		public void Unlink(CustomAttachment attachment) {
			_model.Unlink(attachment);
		}

		/// <summary>
		/// Очищает ссылки на экземпляры и их файлы
		/// </summary>
		public void ClearInstancesData(int coId, IList<int> ciIds) {
			_model.ClearInstancesData(coId, ciIds);
		}

		/// <summary>
		/// Отправляет не синхронизированные комментарии к экземпляру 
		/// </summary>
		public ResourceOperationResult SendNotSyncCommentsSync(int coId, int ciId) {
			// Only comments with a positive CiId are resent, and the rest stay stored. The result
			// is OK with id -1 unless a send fails, in which case the last failing result is
			// returned. For example, with three comments where the second fails and the third
			// succeeds, the second's result is returned.
			var comments = _model.GetNotSyncComments(coId, ciId);
			var result = new ResourceOperationResult(-1, ResourceAccess.OK);
			foreach (var comment in comments) {
				if (comment.CiId > 0) {
					// The local comment is deleted before it is resent; if the send fails,
					// CreateCommentsSync stores it again as a new offline comment, so it is not
					// kept here.
					_model.DeleteComment(coId, ciId, comment.Id);
					// The method's ciId argument, not comment.CiId, is used for both the deletion
					// and the send.
					var commentResult = CreateCommentsSync(coId, ciId, comment.Comment, comment.FieldId);
					if (commentResult.Status != ResourceAccess.OK) {
						result = commentResult;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Resends the unsynced comments of every instance of coId. It uses each comment's own CiId
		/// for deletion and sending, and it applies the same positive-CiId filter and last-failure
		/// result rule as the overload above.
		/// </summary>
		public ResourceOperationResult SendNotSyncCommentsSync(int coId) {
			var comments = _model.GetNotSyncComments(coId);
			var result = new ResourceOperationResult(-1, ResourceAccess.OK);
			foreach (var comment in comments) {
				if (comment.CiId > 0) {
					_model.DeleteComment(coId, comment.CiId, comment.Id);
					Logger.Debug($"SendNotSyncCommentsSync: " + $"coId {coId}, ciId {comment.CiId}, comment {comment.Comment}, " +
						$"fieldId {comment.FieldId}, id {comment.Id}");
					var commentResult = CreateCommentsSync(coId, comment.CiId, comment.Comment, comment.FieldId);
					if (commentResult.Status != ResourceAccess.OK) {
						result = commentResult;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Выполняет запрос на получение данных для нескольких резлуьтатов RTL
		/// </summary>
		public IList<CustomReferenceInstance> GetRtlInstancesSync(int coId, int ciId, int fieldId, int formId,
			IList<IAutocompleteDynamicParam> dynamicParams, string input, string searchFields, int offset, int limit) {
			Logger.Debug($"GetRtlInstancesSync: coId {coId}, ciId {ciId}, " +
						 $"fieldId {fieldId}, formId {formId}, input {input}, " +
						 $"searchFields {searchFields ?? string.Empty}, " +
						 $"offset {offset}, limit {limit}");
			var request = new GetRtl() {
				CoId = coId, CiId = ciId, FieldId = fieldId,
				FormId = formId, Input = input, SearchFields = searchFields,
				Offset= offset, Limit = limit, DynamicParams = dynamicParams
			};
			// A null dynamicParams is only logged, and the request is still sent with it.
			if (dynamicParams == null) {
				Logger.Error("dynamic params is null");
			}
			var requestParams = _requestParamsData.Create();
			requestParams.HttpCommand = HttpCommandInstanceFieldsGetRtl;
			requestParams.Parser = _requestParserBuilder.Build();
			requestParams.AddHttpParams(HttpParams, request);
			var task = _netManager.PerformRequestAsync(requestParams);
			task.Wait();
			// No request is stored in _replyParams, so the reply alone determines the returned
			// list.
			return FinishedOperationGetRtl(task.Result);
		}

		/// <summary>
		/// Выполняет синхронную загрузку данных глобальной операции
		/// </summary>
		public CustomActionResult GlobalActionExecutionSync(string type) {
			// Builds the request from the action type alone, with no object or instance ids.
			var request = new InstanceGlobalActionExecution() { Type = type };
			var requestParams = _requestParamsData.Create();
			requestParams.HttpCommand = HttpCommandGlobalInstanceAction;
			requestParams.Parser = _requestParserBuilder.Build();
			requestParams.AddHttpParams(HttpParams, request);
			var task = _netManager.PerformRequestAsync(requestParams);
			task.Wait();
			// The request is paired with the reply id before FinishedOperationActionExecution
			// runs.
			_replyParams.TryAdd(task.Result.Id, request);
			return FinishedOperationActionExecution(task.Result);
		}

		/// <summary>
		/// Метод установки значения поля
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void SetCustomFieldValue(int coId, int ciId, int dynParamId, CustomFieldType fieldType, string fieldValue, string visibleValue) {
			// MethodImplOptions.Synchronized lets only one thread at a time run this method on the
			// controller instance. The alias comes from the field definitions of coId and is null
			// when the field is not found or no fields are returned.
			var dynamicField = new CustomFieldValueHolder() {
				DynParamId = dynParamId,
				FieldAlias = _customFieldController.GetCustomFields(coId)?
					.FirstOrDefault(x => x.Id == dynParamId)?.Alias,
				FieldType = fieldType,
				FieldValue = fieldValue,
				FieldVisibleValue = visibleValue,
			};
			// The single value is wrapped in a one-item list so the multi-field setter performs
			// the actual update.
			SetCustomFieldsValues(coId, ciId, new List<CustomFieldValueHolder> { dynamicField });
		}

	}
}
