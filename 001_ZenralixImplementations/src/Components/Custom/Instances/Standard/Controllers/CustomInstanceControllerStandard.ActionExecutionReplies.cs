/*
 * Prepares the dynamic parameters sent with a custom action, handles the server's reply, and
 * brings local custom instances in line with the result. Outgoing values are built by the
 * ConvertToRequestDynamicParam overloads, and SetCreateCoordsIfNeed can add coordinates to them. A
 * reply goes to FinishedOperationActionExecution, which records the network status and either
 * throws or hands off to ProcessSuccessActionExecutionResult. That method takes the sent request
 * data back out of _replyParams by reply id and compares it with the returned instance. It then
 * updates _model, sends pending attachments, comments and audits, and raises the access-status
 * event.
 */
using System.IO.Compression;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Exceptions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Implementations.Components.Custom;
using System;
using System.Collections;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Newtonsoft.Json;
using NLog;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Controllers
{
    public partial class CustomInstanceControllerStandard : ICustomInstanceControllerCrUDExt, ISubmittedCustomInstancesManager
    {
        #region Logic

        /// <summary>
        /// Builds one request parameter per input parameter, in input order, matching each by Id
        /// against the field definitions of the given coId. A parameter with no matching field, or
        /// any parameter when the field list is null, gets a null Alias and type Unknown.
        /// </summary>
        private IList<RequestDynamicParam> ConvertToRequestDynamicParam(int coId,
            IList<CustomDynamicParam> dynParams)
        {
            IList<ICustomField> fields = _customFieldController.GetModel().GetCustomFields(coId);
            List<RequestDynamicParam> requestParams = new List<RequestDynamicParam>();
            dynParams.ToList().ForEach(dynParam =>
            {
                ICustomField customField = fields?.FirstOrDefault(field => field.Id == dynParam.Id);
                requestParams.Add(new RequestDynamicParam
                {
                    Id = dynParam.Id,
                    Value = GetRequestDynamicValue(dynParam, customField),
                    Alias = customField?.Alias,
                    Type = customField?.FieldType ?? CustomFieldType.Unknown
                });
            });
            return requestParams;
        }

        /// <summary>
        /// Picks the value to send from the parameter's value and the field's type; the field may
        /// be null, which is treated as Unknown.
        /// </summary>
        private static object GetRequestDynamicValue(CustomDynamicParam dynParam, ICustomField customField)
        {
            if (string.IsNullOrEmpty(dynParam.Value))
            {
                // An empty value falls back to the default value's Id as text, for example
                // DefaultValue.Id 7 gives "7". A missing default or an Id of 0 or less gives null.
                return dynParam.DefaultValue is not { Id: > 0 } ? null : $"{dynParam.DefaultValue.Id}";
            }
            switch (customField?.FieldType ?? CustomFieldType.Unknown)
            {
                // The literal "[]" is sent as null, the same as an empty array value.
                case CustomFieldType.Array when object.Equals(dynParam.Value ?? "", "[]"):
                    return null;
                case CustomFieldType.Array when !string.IsNullOrEmpty(dynParam.Value):
                    // Only a field that is an ICustomFieldArray with Multiselect set has its value
                    // split into a string array; any other array value is sent as the raw string.
                    return (customField as ICustomFieldArray)?.Multiselect ?? false
                        ? dynParam.Value.ToStringArray()
                        : dynParam.Value;
                case CustomFieldType.Numeric:
                    return (dynParam.Value ?? "").ToNumericArray();
                default:
                    return dynParam.Value ?? "";
            }
        }

        /// <summary>
        /// Converts stored value holders into request parameters and normalises three types. Empty
        /// arrays become null, dates are reformatted and booleans become "true" or "false". Other
        /// types pass through unchanged.
        /// </summary>
        private static IList<RequestDynamicParam> ConvertToRequestDynamicParam(IList<CustomFieldValueHolder> fields)
        {
            IList<RequestDynamicParam> result = new List<RequestDynamicParam>();
            foreach (CustomFieldValueHolder field in fields)
            {
                object value = field.FieldValue;
                string visibleValue = field.FieldVisibleValue;
                switch (field.FieldType)
                {
                    case CustomFieldType.Array:
                        // An empty or null array value is sent as null.
                        if (string.IsNullOrEmpty($"{field.FieldValue}"))
                        {
                            value = null;
                        }
                        break;
                    case CustomFieldType.Date:
                        if (!string.IsNullOrEmpty($"{field.FieldValue}"))
                        {
                            try
                            {
                                // The value and the visible value both get the same formatted date
                                // string, so the visible value's previous text is replaced.
                                DateTime date = $"{field.FieldValue}".ToDateTime();
                                value = date.ToZenralixFormatString();
                                visibleValue = date.ToZenralixFormatString();
                            }
                            catch (Exception e)
                            {
                                // Both originals are put back so that a failure partway through
                                // never leaves one of them formatted and the other not.
                                value = field.FieldValue;
                                visibleValue = field.FieldVisibleValue;
                                Logger.Error(e.Message + " " + e.StackTrace, e);
                            }
                        }
                        break;
                    case CustomFieldType.Boolean:
                        if (!string.IsNullOrEmpty($"{field.FieldValue}"))
                        {
                            // Whatever ToBoolean returns is sent as a lowercase text literal, not
                            // as a bool object.
                            value = $"{field.FieldValue}".ToBoolean() ? "true" : "false";
                        }
                        break;
                }
                result.Add(new RequestDynamicParam
                {
                    Id = field.DynParamId,
                    Alias = field.FieldAlias,
                    Value = value,
                    VisibleValue = visibleValue,
                    Type = field.FieldType 
                });
            }
            return result;
        }

        /// <summary>
        /// The reply status is stored in _statusesNetOperation before branching, so it is set even
        /// when this method throws. Every failure is raised as a ResourceOperationResultException
        /// with id -1. Unavailable and OfflineContentError fall back to their default messages when
        /// the reply message is empty, while other statuses pass the reply message on as is.
        /// </summary>
        private CustomActionResult FinishedOperationActionExecution(IReply reply)
        {
            _statusesNetOperation = reply.Status;
            switch (_statusesNetOperation)
            {
                case NetOperation.Successfully:
                    return ProcessSuccessActionExecutionResult(reply);
                case NetOperation.Unavailable:
                    throw new ResourceOperationResultException(
                        new ResourceOperationResult(-1, ResourceAccess.DivisionClosed,
                            string.IsNullOrEmpty(reply.ErrorMessage) ? DefaultErrorMessage : reply.ErrorMessage));
                case NetOperation.OfflineContentError:
                    throw new ResourceOperationResultException(
                        new ResourceOperationResult(-1, ResourceAccess.AvailableForOfflineQuery,
                            string.IsNullOrEmpty(reply.ErrorMessage) ? DefaultOfflineErrorMessage : reply.ErrorMessage));
                default:
                    throw new ResourceOperationResultException(
                        new ResourceOperationResult(-1, ResourceAccess.IncorrectData, reply.ErrorMessage));
            }
        }

        private CustomActionResult ProcessSuccessActionExecutionResult(IReply reply)
        {
            CustomActionResultStandard actionResult = reply.GetParsData<CustomActionResultStandard>();
            if (actionResult.SavedInstance is not CustomInstanceStandard savedInstance)
            {
                return actionResult;
            }
            // Removes the request data stored under this reply id; if there is none, or it is not
            // an InstanceActionExecution, execData stays null and only the steps that do not need
            // it run.
            _replyParams.TryRemove(reply.Id, out object replyParams);
            InstanceActionExecution execData = replyParams as InstanceActionExecution;
            // Starts from the returned instance's CiId, or -1 when there is none, so that no
            // success event is raised unless a positive id is found.
            long ciId = actionResult.Instance?.CiId ?? -1;
            // The returned instance is marked Submitted before it is stored locally by either
            // branch.
            savedInstance.Status = CustomInstanceStatuses.Submitted;
            if (actionResult.Saved)
            {
                // When the server returned the instance that was sent, reference fields are saved
                // and the temporary instance is processed. The instance is then marked as last
                // submitted and added locally as Submitted, in that order.
                if (execData != null && IsInstancesSame(execData, savedInstance))
                {
                    SaveFileFieldsValues(execData);
                    ProcessingOfTemporaryInstanceAfterSubmittingOnServer(savedInstance, execData.CoId, execData.CiId ?? int.MinValue);
                    MarkLastSubmittedInstance(savedInstance);
                    AddLocalInstance(savedInstance.CoId, savedInstance, CustomInstanceStatuses.Submitted);
                }
                else
                {
                    // Otherwise, if the request named a positive local id, the sent values are
                    // written into that local instance and it is marked Submitted. That id is then
                    // used for the success event instead of the returned one.
                    if (execData != null && execData.CiId.HasValue && execData.CiId > 0)
                    {
                        SetCustomFieldsValues(execData.CoId, execData.CiId ?? int.MinValue, ConvertToFieldValueHolders(execData.DynamicParams));
                        SetStates(execData.CoId, execData.CiId ?? int.MinValue, CustomInstanceStatuses.Submitted, true);
                        ciId = execData.CiId ?? int.MinValue;
                    }
                    CreateOrUpdateExecuteActionReceiveInstance(actionResult);
                }
                if (execData != null && execData.CiId.HasValue)
                {
                    // Pending attachments, comments and audits are sent for the request's id
                    // whenever it has a value, negative ids included.
                    SentNotSyncResources(execData.CoId, execData.CiId ?? int.MinValue);
                }
                // The success event is raised only for a positive id.
                if (ciId > 0)
                {
                    RaiseResourceItemAccessStatusChangeEvent(new StatusesResourceItemAccessEventArgs(
                        new ResourceOperationResult(ciId, ResourceAccess.Success, reply.ErrorMessage ?? string.Empty)));
                }
            }
            else
            {
                // An unsaved result is still merged, which is also how a non-info message is
                // recorded as an Error status.
                CreateOrUpdateExecuteActionReceiveInstance(actionResult);
            }
            return actionResult;
        }

        private void AddLocalInstance(int coId, CustomInstance instance, CustomInstanceStatuses status)
        {
            _model.AddLocalInstance(coId, instance, status);
        }

        /// <summary>
        /// Coordinates are added only when the request names a local instance that exists and is
        /// not yet Inserted; no CiId or no local instance means nothing is added.
        /// </summary>
        private void SetCreateCoordsIfNeed(InstanceActionExecution requestData)
        {
            CustomInstance instance = !requestData.CiId.HasValue
                ? null
                : GetInstanceBy(requestData.CoId, requestData.CiId ?? int.MinValue);
            if (instance is {Inserted: false})
            {
                SetCreateCoords(requestData);
            }
        }

        private void SetCreateCoords(InstanceActionExecution requestData)
        {
            // The guard compares the value of GetCoEngine() against 2.
            if(GetCoEngine() < 2)
            {
                // Координаты отправляются только для объектов 2ой версии
                return;
            }
            // An empty list is created so that the coordinate entries below have somewhere to go.
            if (requestData.DynamicParams == null)
            {
                requestData.DynamicParams = new List<RequestDynamicParam>();
            }
            ICustomField latField = _customFieldController.GetModel().GetCustomFieldBy(requestData.CoId, "p_lat");
            if (latField != null)
            {
                // Any existing parameter for the latitude field is removed first, so the request
                // carries exactly one latitude entry with the current reading.
                RequestDynamicParam param = requestData.DynamicParams.FirstOrDefault(x => x.Id == latField.Id);
                if (param != null)
                {
                    requestData.DynamicParams.Remove(param);
                }
                requestData.DynamicParams.Add(new RequestDynamicParam
                {
                    Alias = latField.Alias,
                    Id = latField.Id,
                    Value = _locationProvider.GetActualLocationPoint().Latitude.ToDoubleString(),
                    VisibleValue = _locationProvider.GetActualLocationPoint().Latitude.ToDoubleString(),
                    Type = latField.FieldType
                });
            }
            // Same replace-then-add step for longitude, using the "p_lon" field.
            ICustomField lonField = _customFieldController.GetModel().GetCustomFieldBy(requestData.CoId, "p_lon");
            if (lonField != null)
            {
                RequestDynamicParam param = requestData.DynamicParams.FirstOrDefault(x => x.Id == lonField.Id);
                if (param != null)
                {
                    requestData.DynamicParams.Remove(param);
                }
                requestData.DynamicParams.Add(new RequestDynamicParam
                {
                    Alias = lonField.Alias,
                    Id = lonField.Id,
                    Value = _locationProvider.GetActualLocationPoint().Longitude.ToDoubleString(),
                    VisibleValue = _locationProvider.GetActualLocationPoint().Longitude.ToDoubleString(),
                    Type = lonField.FieldType
                });
            }
        }

        /// <summary>
        /// Copies only the CustomReference parameters of the sent data into the local instance,
        /// with each value turned to text (null becomes ""). It then sets the instance's state to
        /// Temporary. A missing CiId is passed on as int.MinValue.
        /// </summary>
        private void SaveFileFieldsValues(InstanceActionExecution sentData)
        {
            List<CustomFieldValueHolder> fields = sentData.DynamicParams
                .Where(x => x.Type == CustomFieldType.CustomReference)
                .Select(dynParam => new CustomFieldValueHolder
                {
                    FieldValue = $"{dynParam.Value}",
                    FieldVisibleValue = dynParam.VisibleValue,
                    FieldType = dynParam.Type,
                    FieldAlias = dynParam.Alias,
                    DynParamId = dynParam.Id.GetValueOrDefault()
                })
                .ToList();
            SetCustomFieldsValues(sentData.CoId, sentData.CiId ?? int.MinValue, fields);
            // The caller runs ProcessingOfTemporaryInstanceAfterSubmittingOnServer right after
            // this method, once the state has been set to Temporary here.
            SetStates(sentData.CoId, sentData.CiId ?? int.MinValue, CustomInstanceStatuses.Temporary, true);
        }

        /// <summary>
        /// Requires the same CoId, then accepts either a negative sent id matched with a positive
        /// returned id, or equal ids. For example, sent -3 and received 15 gives true, and sent 15
        /// and received 15 gives true. Sent null and received 15 gives false, as does a null
        /// received instance.
        /// </summary>
        private static bool IsInstancesSame(InstanceActionExecution sent, CustomInstance received)
        {
            if (sent.CoId == received?.CoId)
            {
                return (sent.CiId < 0 && received.Id > 0) || sent.CiId == received.Id;
            }
            return false;
        }

        /// <summary>
        /// Does nothing without a SavedInstance. A message whose Type is set and is not "info"
        /// marks the instance as Error and stores the message text. Otherwise the local copy is
        /// replaced only when it is absent or older: a local Time of 100 against 120 is replaced,
        /// but equal times keep the local copy.
        /// </summary>
        private void CreateOrUpdateExecuteActionReceiveInstance(CustomActionResultStandard actionResult)
        {
            if (actionResult.SavedInstance == null)
            {
                return;
            }
            if (actionResult.Message is {Type: not null} && !actionResult.Message.Type.Equals("info"))
            {
                _model.UpdateStatus(actionResult.CoId, actionResult.SavedInstance.Id, CustomInstanceStatuses.Error);
                _model.UpdateMessage(actionResult.CoId, actionResult.SavedInstance.Id, actionResult.Message.Value);
            }
            else
            {
                CustomInstance currentInstance = ((ICustomInstanceModelReadOnly)_model).GetLocalInstanceBy(actionResult.CoId, actionResult.SavedInstance.Id);
                if (currentInstance == null || currentInstance.Time < actionResult.SavedInstance.Time)
                {
                    MarkLastSubmittedInstance(actionResult.SavedInstance);
                    _model.CreateOrUpdateLocalInstance(actionResult.SavedInstance);
                }
            }
        }

        /// <summary>
        /// A null list gives an empty result; each value is turned to text with null becoming "",
        /// and a missing Id becomes 0.
        /// </summary>
        private static IList<CustomFieldValueHolder> ConvertToFieldValueHolders(IList<RequestDynamicParam> dynParams)
        {
            IList<CustomFieldValueHolder> result = (dynParams ?? new List<RequestDynamicParam>()).Select(item => new CustomFieldValueHolder
            {
                FieldValue = $"{item.Value}",
                FieldVisibleValue = item.VisibleValue,
                FieldType = item.Type,
                FieldAlias = item.Alias,
                DynParamId = item.Id.GetValueOrDefault()
            }).ToList();
            return result;
        }

        /// <summary>
        /// Looks up the local instance, which may be null, and passes it to the attachment, comment
        /// and audit senders in that order.
        /// </summary>
        private void SentNotSyncResources(int coId, int ciId)
        {
            CustomInstance instance = ((ICustomInstanceModelReadOnly)_model).GetLocalInstanceBy(coId, ciId);
            SendNotSyncedAttachmentsIfExist(instance);
            SendNotSyncedCommentsIfExist(instance);
            SendNotSyncedAuditsIfExist(instance);
        }

        #endregion
    }
}
