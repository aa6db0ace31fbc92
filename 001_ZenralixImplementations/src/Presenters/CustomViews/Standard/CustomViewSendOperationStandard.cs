/*
 * Sends one grid row to the backend, either creating or updating its record, then recalculates the
 * record's views and raises SendCompleteEvent. SendRecord runs SendRecordSync on a background
 * task. The sync path locks the record through the LockRecord delegate, creates rows whose
 * InstanceId is at or below zero and updates the rest, and shows any error text through ShowToast.
 * An update goes through the custom action aliased "sysdef_update" in the JavaScript environment
 * when its checks and scripts pass; otherwise it calls the instance controller directly. Both
 * paths normalize field values the same way before sending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Implementations.Presenters.CustomViews.Standard.Beans;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;
using Zenralix.Interfaces.Components.Custom.UIRules.Controllers;
using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;

namespace Zenralix.Implementations.Presenters.CustomViews.Standard
{
    public class CustomViewSendOperationStandard : ICustomViewSendOperation
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomViewSendOperationStandard>();

        #region Actions

        /// <summary>
        /// The delegates default to no-op stubs, so the class works before a view assigns them.
        /// LockRecord is invoked without a null check, so assigning it null makes a send throw,
        /// whereas ShowToast is invoked with one.
        /// </summary>
        public Action<int, int> LockRecord { get; set; } = ActionStub.NullAction;
        public Action<int, int> UnlockRecord { get; set; } = ActionStub.NullAction;
        public Action<string> ShowToast { get; set; } = ActionStub.NullAction;

        #endregion  // Actions

        /// <summary>
        /// Alias of the custom action that, when an object has one, turns a plain update into a
        /// scripted one.
        /// </summary>
        private const string AliasForCustomUpdateAction = "sysdef_update";

        private readonly ICustomInstanceController _customInstanceController;
        private readonly ICustomActionController _customActionController;
        private readonly ICustomPermissionController _customPermissionController;
        private readonly ICustomUiRuleController _customUiRuleController;
        private readonly IFilterCalculationService _filterCalculationService;

        private readonly IL10NProvider _l10NProvider;
        private readonly IRemoteSettingsController _remoteSettingsController;
        private readonly IActionExecutionLogicFactory _actionExecutionLogicFactory;

        public CustomViewSendOperationStandard(
            ICustomInstanceController customInstanceController,
            ICustomActionController customActionController,
            ICustomPermissionController customPermissionController,
            ICustomUiRuleController customUiRuleController,
            IFilterCalculationService filterCalculationService, 
            IL10NProvider l10NProvider,
            IRemoteSettingsController remoteSettingsController,
            IActionExecutionLogicFactory actionExecutionLogicFactory) 
        {
            _customInstanceController = customInstanceController;
            _customActionController = customActionController;
            _customPermissionController = customPermissionController;
            _customUiRuleController = customUiRuleController;
            _filterCalculationService = filterCalculationService;

            _l10NProvider = l10NProvider;
            _remoteSettingsController = remoteSettingsController;
            _actionExecutionLogicFactory = actionExecutionLogicFactory;
        }

        public event EventHandler<Zenralix.Interfaces.Components.Custom.Instances.Models.EventsArgs.CustomItemsIdsArgs> SendCompleteEvent;

        public void SendRecord(GridViewRow row, IJsEnvironment js)
        {
            // The task is neither awaited nor kept, so callers learn of completion only through
            // SendCompleteEvent.
            Task.Factory.StartNew(() => SendRecordSync(row, js));
        }

        public void SendRecordSync(GridViewRow row, IJsEnvironment js)
        {
            // A null row is only logged: nothing is locked, sent or raised.
            if (row == null)
            {
                Logger.Error("Try send nullable row");
                return;
            }

            Logger.Debug($"SendRecord {row.InstanceId}, start");
            LockRecord(row.ObjectId, row.InstanceId);
            Logger.Debug($"SendRecord: record {row.InstanceId} locked");

            var resultOfOperation = ProcessInstance(row, js);

            Logger.Debug($"SendRecord: record {row.InstanceId} processed");

            if (!string.IsNullOrEmpty(resultOfOperation.ErrorMessage))
            {
                ShowToast?.Invoke(resultOfOperation.ErrorMessage);
            }

            // The id used for view recalculation comes from the result. Failure results built in
            // this class carry the row's own InstanceId, while created instances and action
            // results can carry the id the server returned.
            var id = (int) resultOfOperation.Id;
                
            RecalculateInstanceViews(row.ObjectId, id, row.ParentCoId, row.ParentCiId, row.ParentFieldId, row.ViewId);

            Logger.Debug($"SendRecord {id}: resultOfOperation.Status = {resultOfOperation.Status}");

            RaiseOnSendComplete(row.ObjectId, row.InstanceId);
        }

        private ResourceOperationResult ProcessInstance(GridViewRow row, IJsEnvironment js)
        {
            // Zero and negative ids mean a record that is not yet on the server. For example,
            // InstanceId -3 is created and 17 is updated.
            return row.InstanceId <= 0 ? CreateInstance(row) : UpdateInstance(row, js);
        }

        private ResourceOperationResult UpdateInstance(GridViewRow row, IJsEnvironment js)
        {
            // Each of these checks falls back to the controller's plain update instead of failing:
            // the update permission rule evaluating false, no action aliased sysdef_update, or
            // that action's Condition evaluating false.
            if (!HasPermissionForUpdate(js, row.ObjectId)) return UpdateInstanceSync(row);
            var customAction = _customActionController.GetEntriesBy(row.ObjectId).
                FirstOrDefault(x => Equals(x.Alias, AliasForCustomUpdateAction));
            if (customAction == null || !js.CalculateFunction(customAction.Condition)) return UpdateInstanceSync(row);
            // on_submit rules run before the instance is placed in the JS environment. A failing
            // rule ends the update with ServerDenied, and nothing is sent.
            if (!ExecuteOnSubmitScript(js, row.ObjectId))
            {
                return new ResourceOperationResult(row.InstanceId, ResourceAccess.ServerDenied,
                    "Execution of OnSubmit ui rule error");
            }

            // The action's client script and server execution both read the instance, action and
            // parent that are set here, so this must come first.
            SetInstanceToJsEnvironment(row, js);
            // False here means either the script evaluated false or the action is ClientOnly. Both
            // end as Success with an empty message and no server call.
            if (!ExecuteClientScript(js, customAction))
            {
                return new ResourceOperationResult(row.InstanceId, ResourceAccess.Success, "");
            }

            var actionResult = _actionExecutionLogicFactory.Create().Execute(js, customAction,
                new InstanceActionExecution
                {
                    CoId = row.ObjectId,
                    CiId = row.InstanceId,
                    ActionId = customAction.Id,
                    ViewId = row.ViewId,
                    ParentCoId = row.ParentCoId,
                    ParentCiId = row.ParentCiId,
                    DynamicParams = ConstructDynamicParams(row)
                });

            return ProcessActionResult(row, actionResult);
        }

        /// <summary>
        /// An info message whose Value is null gets a localized "Empty info message". Any other
        /// message type with a null Value gets "Can't Execute Action". The id prefers the instance
        /// returned by the action and falls back to the row's InstanceId.
        /// </summary>
        private ResourceOperationResult ProcessActionResult(GridViewRow row, CustomActionResult actionResult)
        {
            var message = string.Empty;
            var resourceOperationResult = ResourceAccess.ServerDenied;
            if (actionResult.Message != null)
            {
                if (Equals(actionResult.Message.Type, "info"))
                {
                    message = actionResult.Message.Value ??
                              _l10NProvider.GetStringFor("empty_info_message", "Empty info message");
                }
                else
                {
                    resourceOperationResult = ResourceAccess.ServerDenied;
                    message = actionResult.Message.Value ??
                              _l10NProvider.GetStringFor("cant_execute_action", "Can't Execute Action");
                }
            }

            return new ResourceOperationResult(actionResult.Instance?.Id ?? row.InstanceId, resourceOperationResult,
                message);
        }

        private void SetInstanceToJsEnvironment(GridViewRow row, IJsEnvironment js)
        {
            // IsInstanceNew picks which action name, "create" or "edit", the scripts see.
            js.SetAction(IsInstanceNew(row) ? "create" : "edit");
            js.SetInstance(row.ObjectId, row.InstanceId,
                row.ParentCoId, row.ParentCiId, row.Fields.Cast<IJsFieldData>().ToArray());
            js.SetParent(row.ParentCoId, row.ParentCiId);
        }

        /// <summary>
        /// Reads CoEngine from remote settings. Null settings or any exception while reading them
        /// yields 1.
        /// </summary>
        private float GetCoEngine()
        {
            try
            {
                var settings = _remoteSettingsController.GetRemoteSettings();
                // The property pattern matches only a non-null settings object and binds its
                // CoEngine value.
                if (settings is {CoEngine: var coEngineFromSettings})
                {
                    return coEngineFromSettings;
                }
            }
            catch (Exception)
            {
                //ignore
            }

            return 1;
        }

        private bool IsInstanceNew(GridViewRow row)
        {
            // With CoEngine above 1, newness comes from the row's Inserted flag; otherwise it
            // comes from a negative id. For example, CoEngine 2 with Inserted false gives "create"
            // even for InstanceId 12. CoEngine 1 with InstanceId -4 gives "create", while
            // InstanceId 5 gives "edit".
            var isMtm = GetCoEngine() > 1;
            return (isMtm && !row.Inserted) || (!isMtm && row.InstanceId < 0);
        }

        private bool HasPermissionForUpdate(IJsEnvironment js, int coId)
        {
            // A missing update permission means the update is allowed; otherwise its Rule is
            // evaluated in the JS environment.
            var updatePermission = GetPermissionsBy(coId).FirstOrDefault(x =>
                Equals(x.Action, PermissionNames.update.GetDescription()));
            return updatePermission == null || js.CalculateFunction(updatePermission.Rule);
        }

        private IList<CustomPermission> GetPermissionsBy(int coId)
        {
            // Cached entries are used first. An empty list triggers a synchronous sync for the
            // object and a second read, whose result is returned even if it is still empty.
            var permissionsForCoId = _customPermissionController.GetEntriesBy(coId);
            if (permissionsForCoId.Count > 0)
            {
                return permissionsForCoId;
            }
            _customPermissionController.SyncForCoBySync(coId);
            return _customPermissionController.GetEntriesBy(coId);
        }

        private bool ExecuteOnSubmitScript(IJsEnvironment js, int coId)
        {
            // UI rules use the same pattern: an empty cache triggers one synchronous sync and a
            // re-read.
            var uiRules = _customUiRuleController.GetEntriesBy(coId);
            if (uiRules.Count == 0)
            {
                _customUiRuleController.SyncForCoBySync(coId);
                uiRules = _customUiRuleController.GetEntriesBy(coId);
            }

            // Only on_submit rules run, in list order. The first one that evaluates false stops
            // the loop. With no such rules, the method returns true.
            foreach (var rule in uiRules)
            {
                if (rule.Event != "on_submit") continue;
                var script = rule.Script.GetShieldScript(true);
                if (!js.CalculateFunction(script))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool ExecuteClientScript(IJsEnvironment js, CustomAction action)
        {
            var customActionText = action.Script;
            // Wraps the action script in a function ending in return true, so a script that
            // neither returns nor throws still yields true. The doubled braces are escapes for
            // literal braces in the interpolated string.
            var clientScriptRun = $"customAction = function() {{\n{customActionText}; \nreturn true;}}; customAction();";
            // A ClientOnly action turns a successful run into false, so the caller skips server
            // execution.
            return js.CalculateFunction(clientScriptRun, false, true) && !action.ClientOnly;
        }

        // ReSharper disable once CognitiveComplexity
        private IList<RequestDynamicParam> ConstructDynamicParams(GridViewRow row)
        {
            // Fields with FieldId 0 are skipped. Boolean fields are normalized in place on the row
            // before their value is read, so the row itself changes.
            var fields = new List<RequestDynamicParam>();
            row.Fields.ToList().ForEach(item =>
                {
                    if (item.FieldId == 0)
                    {
                        return;
                    }

                    FormatItemValues(item);

                    fields.Add(new RequestDynamicParam
                    {
                        Id = item.FieldId,
                        Alias = item.FieldAlias,
                        Value = GetTypedValue(item),
                        VisibleValue = item.VisibleValue,
                        Type = item.FieldType
                    });
                }
            );

            return fields;
        }

        /// <summary>
        /// A non-empty Date is converted with ToDateTime and ToZenralixFormatString; if conversion
        /// throws, the error is logged and the raw string is sent instead. An empty Date or Enum
        /// breaks out and returns the raw Value. A multiselect Enum becomes a string array and
        /// ListOfInt becomes a numeric array. All other types return the raw Value.
        /// </summary>
        private object GetTypedValue(GridViewField item)
        {
            switch (item.FieldType)
            {
                case CustomFieldType.Date:
                    if (string.IsNullOrEmpty(item.Value)) break;
                    try
                    {
                        return item.Value.ToDateTime().ToZenralixFormatString();
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.Message + " " + e.StackTrace, e);
                        return item.Value;
                    }
                case CustomFieldType.Enum:
                    if (string.IsNullOrEmpty(item.Value))
                        break;
                    return item.Multiselect ? GetMultiselectEnumValue(item) : item.Value;
                case CustomFieldType.ListOfInt:
                    return item.Value.ToNumericArray();
                default:
                    return item.Value;
            }

            return item.Value;
        }

        private static object GetMultiselectEnumValue(GridViewField item)
        {
            return item.Value.ToStringArray();
        }

        private ResourceOperationResult UpdateInstanceSync(GridViewRow row)
        {
            return _customInstanceController.UpdateInstanceSync(row.InstanceId, row.ObjectId,
                ConstructValueHolders(row), row.ParentCoId, row.ParentCiId);
        }

        /// <summary>
        /// Applies the same filtering and normalization as ConstructDynamicParams but produces
        /// CustomFieldValueHolder objects. Normalizing a field twice gives the same result, because
        /// "true" stays "true" and everything else stays "false".
        /// </summary>
        private IList<CustomFieldValueHolder> ConstructValueHolders(GridViewRow row)
        {
            var fields = new List<CustomFieldValueHolder>();
            row.Fields.ToList().ForEach(item =>
                {
                    if (item.FieldId == 0)
                    {
                        return;
                    }

                    FormatItemValues(item);

                    var valueHolder = new CustomFieldValueHolder
                    {
                        DynParamId = item.FieldId,
                        FieldValue = GetTypedValue(item),
                        FieldVisibleValue = item.VisibleValue,
                        FieldType = item.FieldType,
                        FieldAlias = item.FieldAlias
                    };

                    fields.Add(valueHolder);
                }
            );

            return fields;
        }

        /// <summary>
        /// Only Boolean fields are rewritten; every other type keeps its Value and VisibleValue.
        /// </summary>
        private static void FormatItemValues(GridViewField item)
        {
            if (item.FieldType == CustomFieldType.Boolean)
            {
                FormatBooleanItemValues(item);
            }
        }

        private static void FormatBooleanItemValues(GridViewField item)
        {
            // Any value other than "true", ignoring case, becomes "false"/"No"; a null Value is
            // treated as false.
            if (item.Value?.ToLower().Equals("true") == true)
            {
                item.Value = "true";
                item. VisibleValue = "Yes";
            }
            else
            {
                item.Value = "false";
                item.VisibleValue = "No";
            }
        }

        /// <summary>
        /// The row's values are written into the local model first, then the local instance is read
        /// back and sent. If no local instance exists for the row's ids, the result is ServerDenied
        /// with a localized message and nothing is sent.
        /// </summary>
        private ResourceOperationResult CreateInstance(GridViewRow row)
        {
            Logger.Debug("CreateInstance: start");
        
            SaveForm(row);
            var instance = _customInstanceController.GetModel().GetLocalInstanceBy(row.ObjectId, row.InstanceId);
            ResourceOperationResult result;
            if (instance == null)
            {
                result = new ResourceOperationResult(row.InstanceId, ResourceAccess.ServerDenied,
                    _l10NProvider.GetStringFor("cant_create_null_record", "Can't create null record"));
            }
            else
            {
                result = _customInstanceController.CreateInstanceSync(instance, 
                    row.ParentCoId, row.ParentCiId, 0, row.ViewId);
            }
        
            Logger.Trace("CreateInstance: finished");
        
            return result;
        }

        private void SaveForm(GridViewRow row)
        {
            _customInstanceController.SetCustomFieldsValues(row.ObjectId, row.InstanceId, ConstructValueHolders(row));
        }

        /// <summary>
        /// Recalculation errors are logged and swallowed, so the send still finishes and the
        /// completion event still fires.
        /// </summary>
        private void RecalculateInstanceViews(int coId, int ciId, int parentCoId, int parentCiId, int parentFieldId, int viewId)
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

        private void RaiseOnSendComplete(int coId, int ciId)
        {
            // The null-conditional invoke means nothing happens when there are no subscribers.
            SendCompleteEvent?.Invoke(this,
                new Zenralix.Interfaces.Components.Custom.Instances.Models.EventsArgs.CustomItemsIdsArgs(coId, ciId));
        }
    }
}
