/*
 * Submits a custom object form on a started task, either creating or updating an instance, and
 * reports progress and outcome through the assignable spinner and result callbacks. Before
 * anything is sent, empty visible Shape fields receive new GeoJSON ids and the required visible
 * fields are checked. Create first writes the field values locally and then sends the stored local
 * instance; update sends freshly built value holders directly. After the send, instance views are
 * recalculated and a parent instance may be re-synced. On success, presaved data is removed and
 * OnCreateSuccessEvent is raised, with every step reading the shared state held in the injected
 * form data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.EventsArgs;
using Zenralix.Interfaces.Components.Custom.Presavers;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Presenters.CustomObjectForm.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;

namespace Zenralix.Implementations.Presenters.CustomObjectForm.Standard
{
    public class CustomObjectFormSendOperation : ICustomObjectFormSendOperation
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomObjectFormSendOperation>();
        private readonly ICustomInstanceController _customInstanceController;
        private readonly IL10NProvider _l10NProvider;
        private readonly ICustomObjectFormPresenterData _formData;
        private readonly IRemoteSettingsController _remoteSettingsController;
        private readonly IPresaveInstanceResource _presaveInstanceResource;
        private readonly IFilterCalculationService _filterCalculationService;
        private readonly IGeoJsonController _geoJsonController;

        /// <summary>
        /// Callbacks default to stubs so the started task can call them without null checks, even
        /// when no view has assigned them.
        /// </summary>
        public Action<string> ShowSpinner { get; set; } = ActionStub.NullAction;
        public Action HideSpinner { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// The default only writes a debug log line, so a result is silently dropped unless a
        /// handler is assigned.
        /// </summary>
        public Action<SendOperationStatus, string> ShowSendOperationResult { get; set; } = NullAction;

        public CustomObjectFormSendOperation(ICustomInstanceController customInstanceController,
            IGeoJsonController geoJsonController,
            ICustomObjectFormPresenterData formPresenterData,
            IL10NProvider l10NProvider,
            IPresaveInstanceResource presaveInstanceResource,
            IFilterCalculationService filterCalculationService,
            IRemoteSettingsController remoteSettingsController)
        {
            _customInstanceController = customInstanceController;
            _formData = formPresenterData;
            _l10NProvider = l10NProvider;
            _remoteSettingsController = remoteSettingsController;
            _geoJsonController = geoJsonController;
            _presaveInstanceResource = presaveInstanceResource;
            _filterCalculationService = filterCalculationService;
        }

        /// <summary>
        /// Raised inside the started task after a successful update as well as a successful create,
        /// including the offline statuses that are reported as Success.
        /// </summary>
        public event EventHandler<CustomItemsIdsArgs> OnCreateSuccessEvent;

        /// <summary>
        /// A required item fails when either its stored value or its display value is empty; hidden
        /// required items are ignored, and an empty FormItems list counts as filled.
        /// </summary>
        public bool AllRequiredFieldAreFilled()
        {
            return !_formData.FormItems.Any(x =>
                x.IsRequired && x.IsVisible && (string.IsNullOrEmpty(x.FieldValue) ||
                                                string.IsNullOrEmpty(x.FieldVisibleValue)));
        }

        public void SendUpdateForm()
        {
            SendFormBase(_l10NProvider.GetStringFor("start_update", "Start update!"),
                _l10NProvider.GetStringFor("default_success_updated_message", "The record was successfully updated"),
                UpdateInstance);
        }

        public void SendCreateForm()
        {
            SendFormBase(_l10NProvider.GetStringFor("start_create", "Start create!"),
                _l10NProvider.GetStringFor("default_success_created_message", "The record was successfully created"),
                CreateInstance);
        }

        /// <summary>
        /// Returns as soon as the task is started. ProcessInstance receives the first form item,
        /// whose ObjectId and InstanceId identify the record to create or update.
        /// </summary>
        private void SendFormBase(string startMessage, string successfulMessage, Func<CustomObjectFormItem, ResourceOperationResult> ProcessInstance)
        {
            Task.Factory.StartNew(() =>
            {
                ShowSpinner(startMessage);

                // Status starts as Error with the mandatory-fields message, so that is what the
                // user sees when validation fails or FormItems is empty; CreateSpecialFieldsValues
                // may overwrite the message with a GeoJSON error.
                string operationMessage = _l10NProvider.GetStringFor("not_all_mandatory_fields_filled", "Not all mandatory fields are filled");
                SendOperationStatus operationStatus = SendOperationStatus.Error;
                int instanceId = -1;


                // Short-circuit order matters: GeoJSON ids are filled in before the required
                // check, so a required empty Shape field passes once its GeoJSON record is
                // created.
                if (CreateSpecialFieldsValues(ref operationMessage) && AllRequiredFieldAreFilled())
                {
                    CustomObjectFormItem firstFormItem = _formData.FormItems.FirstOrDefault();
                    if (firstFormItem != null)
                    {
                        var result = ProcessInstance(firstFormItem);
                        // Views are recalculated with the returned id whatever the status,
                        // including error results.
                        instanceId = (int)result.Id;
                        RecalculateInstanceViews(_formData.ObjectId, instanceId,
                            _formData.ParentCoId, _formData.ParentCiId, _formData.ParentFieldId, _formData.ViewId);
                        switch (result.Status)
                        {
                            case Statuses.ResourceAccess.Success:
                                operationMessage = successfulMessage;
                                operationStatus = SendOperationStatus.Success;
                                break;
                            // These connection-related statuses are reported as Success, and the
                            // default message tells the user the data will be submitted once the
                            // connection is back.
                            case Statuses.ResourceAccess.NoInternetConnection:
                            case Statuses.ResourceAccess.BadInternetConnection:
                            case Statuses.ResourceAccess.ShadowProperty:
                                operationMessage = string.IsNullOrEmpty(result.ErrorMessage)
                                    ? _l10NProvider.GetStringFor("internet_connection_error_re_establish", "Internet connection error. Information will be submitted when Internet connection re-establish")
                                    : result.ErrorMessage;
                                operationStatus = SendOperationStatus.Success;
                                break;
                            case Statuses.ResourceAccess.Undefined:
                            case Statuses.ResourceAccess.Forbidden:
                            case Statuses.ResourceAccess.NotFound:
                            case Statuses.ResourceAccess.Unauthorized:
                            case Statuses.ResourceAccess.ServerError:
                            case Statuses.ResourceAccess.Timeout:
                            case Statuses.ResourceAccess.BadRequest:
                            case Statuses.ResourceAccess.Conflict:
                                operationMessage = string.IsNullOrEmpty(result.ErrorMessage)
                                    ? _l10NProvider.GetStringFor("unknown_server_error_message", "Unknown error: empty error message from server")
                                    : result.ErrorMessage;
                                operationStatus = SendOperationStatus.Error;
                                break;
                        }
                        // The parent is re-synced only on success, when not fully offline, when
                        // both parent ids are non-zero, and when the parent differs from this
                        // form's own instance and object. For example, ParentCiId 12, ParentCoId
                        // 3, InstanceId 40 and ObjectId 5 triggers a sync. BadInternetConnection
                        // and ShadowProperty still attempt the sync.
                        if (result.Status != Statuses.ResourceAccess.NoInternetConnection
                            && operationStatus == SendOperationStatus.Success
                            && _formData.ParentCiId != 0
                            && _formData.ParentCoId != 0
                            && _formData.ParentCiId != _formData.InstanceId
                            && _formData.ParentCoId != _formData.ObjectId)
                        {
                            result = _customInstanceController.SyncInstancesForSync(_formData.ParentCiId.ToList(), _formData.ParentCoId, GetRecordsLimit());
                            // A failed parent sync only replaces the message; operationStatus
                            // stays Success.
                            if (result.Status != Statuses.ResourceAccess.Success)
                            {
                                operationMessage = result.ErrorMessage ?? _l10NProvider.GetStringFor("need_update_form_manually_msg", "Internet connection error, please update form manually");
                            }
                        }

                        // Presaves are removed for every Success outcome, including the offline
                        // ones.
                        if (operationStatus.Equals(SendOperationStatus.Success))
                        {
                            RemovePresave();
                        }
                    }
                }

                // The spinner is hidden before the result is shown. The success event is raised
                // only after the result callback returns.
                HideSpinner();
                ShowSendOperationResult(operationStatus, operationMessage);

                if (operationStatus == SendOperationStatus.Success)
                {
                    RaiseOnCreateSuccess(_formData.ObjectId, instanceId);
                }
            });
        }

        /// <summary>
        /// Each visible Shape field with an empty value gets a new GeoJSON record, and its id is
        /// written to both FieldValue and FieldVisibleValue so the required check passes. The
        /// method stops at the first failure with the error message, leaving ids already created in
        /// earlier items; it returns true when there are no such fields.
        /// </summary>
        private bool CreateSpecialFieldsValues(ref string operationMessage)
        {
            var geoJsonFields = _formData.FormItems.Where(x =>
                x.FieldType == CustomFieldType.Shape && x.IsVisible && string.IsNullOrEmpty(x.FieldValue));
            foreach (var geoJson in geoJsonFields)
            {
                var geoJsonInstanceResult = _geoJsonController.CreateNewGeoJson(_formData.ObjectId, geoJson.FieldId);
                if (geoJsonInstanceResult.Status != Statuses.ResourceAccess.Success)
                {
                    operationMessage = geoJsonInstanceResult.ErrorMessage ??
                                 _l10NProvider.GetStringFor("unknown_error", "Unknown Error");
                    return false;
                }

                var geoJsonInstanceResultFormattedValue = $"{geoJsonInstanceResult.Id}";
                geoJson.FieldVisibleValue = geoJsonInstanceResultFormattedValue;
                geoJson.FieldValue = geoJsonInstanceResultFormattedValue;
            }

            return true;
        }

        /// <summary>
        /// Exceptions from the filter service are logged and swallowed, so a recalculation failure
        /// does not stop the send flow or hide the result from the user.
        /// </summary>
        private void RecalculateInstanceViews(int coId, int ciId, int parentCoId, int parentCiId, int parentFieldId,
            int viewId)
        {
            try
            {
                _filterCalculationService.UpdateInstanceViewsByInstance(coId, ciId, parentCoId, parentCiId, parentFieldId, viewId);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message + " " + e.StackTrace, e);
            }
        }

        private void RaiseOnCreateSuccess(int coId, int id)
        {
            OnCreateSuccessEvent?.Invoke(this, new CustomItemsIdsArgs(coId, id));
        }

        /// <summary>
        /// Writes the values locally under the first item's object and instance ids. It does
        /// nothing when the form data or its items are null or empty.
        /// </summary>
        private void SaveForm()
        {
            if ((_formData?.FormItems?.Count ?? 0) == 0)
            {
                return;
            }

            int coId = _formData.FormItems[0].ObjectId;
            int ciId = _formData.FormItems[0].InstanceId;
            _customInstanceController.SetCustomFieldsValues(coId, ciId, ConstructValueHolders());
        }

        /// <summary>
        /// FormatItemValues changes each item in place before it is copied, so normalized boolean
        /// values also remain in the form data itself.
        /// </summary>
        private List<CustomFieldValueHolder> ConstructValueHolders()
        {
            var fields = new List<CustomFieldValueHolder>();
            _formData.FormItems.ToList().ForEach(item =>
            {
                FormatItemValues(item);
                var fieldValueHolder = new CustomFieldValueHolder
                {
                    DynParamId = item.FieldId,
                    FieldAlias = item.FieldAlias,
                    FieldType = item.FieldType,
                    FieldValue = GetTypedValue(item),
                    FieldVisibleValue = item.FieldVisibleValue
                };
                fields.Add(fieldValueHolder);
            });
            return fields;
        }

        /// <summary>
        /// Dates are reformatted, and the raw string is kept if parsing fails. A single-select enum
        /// keeps its raw string, while a multiselect enum becomes a string array. Autocomplete is
        /// always converted to a numeric array, even when empty. Empty dates and enums, and all
        /// other types, fall through to the raw Value.
        /// </summary>
        private object GetTypedValue(CustomObjectFormItem item)
        {
            switch (item.FieldType)
            {
                case CustomFieldType.Date:
                    if (!string.IsNullOrEmpty(item.Value))
                    {
                        try
                        {
                            return item.Value.ToDateTime().ToZenralixFormatString();
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e.Message + " " + e.StackTrace, e);
                            return item.Value;
                        }
                    }

                    break;
                case CustomFieldType.Enum:
                    if (!string.IsNullOrEmpty(item.Value))
                    {
                        if (!item.Multiselect)
                        {
                            return item.Value;
                        }

                        return GetMultiselectEnumValue(item);
                    }

                    break;
                case CustomFieldType.Autocomplete:
                    return item.Value.ToNumericArray();
            }

            return item.Value;
        }

        private static object GetMultiselectEnumValue(CustomObjectFormItem item)
        {
            return item.Value.ToStringArray();
        }

        /// <summary>
        /// Update sends the value holders directly without the local SaveForm step, and passes
        /// ParentCiId unchanged.
        /// </summary>
        private ResourceOperationResult UpdateInstance(CustomObjectFormItem formItem)
        {
            return _customInstanceController.UpdateInstanceSync(formItem.InstanceId, formItem.ObjectId,
                ConstructValueHolders(),
                _formData.ParentCoId,
                _formData.ParentCiId);
        }

        /// <summary>
        /// Saves locally first, then reads the instance back from the local model. A missing
        /// instance becomes a ServerError result carrying the form item's instance id, so
        /// SendFormBase reports an error.
        /// </summary>
        private ResourceOperationResult CreateInstance(CustomObjectFormItem formItem)
        {
            SaveForm();
            var instance = _customInstanceController.GetModel()
                .GetLocalInstanceBy(formItem.ObjectId, formItem.InstanceId);
            return instance == null
                ? new ResourceOperationResult(formItem.InstanceId, Statuses.ResourceAccess.ServerError,
                    _l10NProvider.GetStringFor("cant_create_null_record", "Can't create null record"))
                : _customInstanceController.CreateInstanceSync(instance, _formData.ParentCoId,
                    _formData.ParentCiId < 0 ? 0 : _formData.ParentCiId, _formData.ParentFieldId, _formData.ViewId);
        }

        private static void FormatItemValues(CustomObjectFormItem item)
        {
            if (item.FieldType == CustomFieldType.Boolean)
            {
                FormatBooleanItemValues(item);
            }
        }

        /// <summary>
        /// Comparison is case-insensitive: "TRUE" becomes "true"/"Yes", while any other text, such
        /// as "False" or "abc", becomes "false"/"No". The display strings are fixed and not
        /// localized.
        /// </summary>
        private static void FormatBooleanItemValues(CustomObjectFormItem item)
        {
            if (item.FieldValue.ToLower().Equals("true"))
            {
                item.FieldValue = "true";
                item.FieldVisibleValue = "Yes";
            }
            else
            {
                item.FieldValue = "false";
                item.FieldVisibleValue = "No";
            }
        }

        private void RemovePresave()
        {
            // An existing instance (id above 0) has all of its presaves deleted by object and
            // instance.
            if (_formData.InstanceId > 0)
            {
                _presaveInstanceResource.DeleteAll(_formData.ObjectId, _formData.InstanceId);
                return;
            }

            // For a new record, every presaved new instance under the same parent object, parent
            // instance and parent field is deleted one by one.
            var newInstances = _presaveInstanceResource.GetNewInstances(_formData.ObjectId,
                _formData.ParentCoId, _formData.ParentCiId, _formData.ParentFieldId);
            foreach (int ciId in newInstances)
            {
                _presaveInstanceResource.Delete(_formData.ObjectId, ciId, _formData.ParentCoId, _formData.ParentCiId, _formData.ParentFieldId);
            }
        }

        private static void NullAction(SendOperationStatus arg1, string arg2)
        {
            Logger.Debug("Stub for ShowSendOperationResult");
        }

        private int GetRecordsLimit()
        {
            // Falls back to 15 records per packet when remote settings are missing or the limit is
            // not set.
            return _remoteSettingsController.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;
        }
    }


}
