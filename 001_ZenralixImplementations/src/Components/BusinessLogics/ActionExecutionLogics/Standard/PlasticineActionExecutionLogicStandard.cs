/*
 * Extends the standard action logic with an execution mode read from the action's options.
 * Depending on that mode, Execute runs the portal script locally in the JS environment, calls the
 * server, or does both; a response script can then inspect the result and replace it with an empty
 * one. Before a server call, a new record that still has a negative id is first created on the
 * server so the action refers to a real id. When the server reports an unknown error or is
 * unavailable in default mode, the portal script runs locally as a fallback. After the base
 * processing, the result's options can delete a removed record, and its force-sync list syncs the
 * named instances.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Exceptions;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenralix.Implementations.Components.BusinessLogics.ActionExecutionLogics.Standard
{
    public class PlasticineActionExecutionLogicStandard : ActionExecutionLogicStandard
    {
        private readonly ICustomFieldController _fieldController;
        /// <summary>
        /// One result with Target none is kept per instance. It is returned for a null result and
        /// whenever the response script returns false, so every such case gets the same object.
        /// </summary>
        private readonly CustomActionResult EmptyActionResult = new () { Target = "none" };

        public PlasticineActionExecutionLogicStandard(
            ICustomFieldController fieldController,
            ICustomInstanceController instanceController,
            ICustomInstanceViewController instanceViewController,
            IPresaveInstanceResource presaveInstanceResource,
            IRemoteSettingsController remoteSettingsController) : 
            base(instanceController, instanceViewController, presaveInstanceResource, remoteSettingsController)
        {
            _fieldController = fieldController;
        }

        public override CustomActionResult Execute(IJsEnvironment js, CustomAction action, InstanceActionExecution requestData)
        {
            CustomActionResult result = EmptyActionResult;
            // When Options, MC or Exec is missing, this gives default(MCExec).
            MCExec exec = (action.Options?.MC?.Exec).GetValueOrDefault();
            // Default mode calls only the server. Qatalog mode runs only locally. Any other mode
            // runs locally first and then calls the server, whose result replaces the local one.
            if (exec != MCExec.Default)
                result = ExecuteActionLocally(js, action, requestData);
            if (exec != MCExec.Qatalog)
                result = ExecuteServerPartForCustomAction(js, action, requestData);
            // The response script works on whichever result is current, and a null result passes
            // through unchanged.
            result = ExecuteResponseScript(js, action, result);

            // A null result is passed on as it is. The base method returns early for it, and both
            // option handlers also accept null.
            ProcessResult(requestData, result);
            return result ?? EmptyActionResult;
        }

        /// <summary>
        /// Processes action result by this way:
        /// 1. Base processing of the result;
        /// 2. Handle the options of the result;
        /// 3. Handle forced synchronization of the result.
        /// </summary>
        protected override void ProcessResult(InstanceActionExecution requestData, CustomActionResult actionResult)
        {
            base.ProcessResult(requestData, actionResult);
            ParseAndHandleOptions(actionResult);
            ParseAndHandleMcForceSync(actionResult);
        }

        /// <summary>
        /// Method executes <paramref name="action"/> directly on client side from <paramref name="requestData"/>,
        /// without sending to Co server.
        /// </summary>
        /// <param name="js"></param>
        /// <param name="action"></param>
        /// <param name="requestData"></param>
        /// <returns>The <see cref="CustomActionResult"/>.</returns>
        private CustomActionResult ExecuteActionLocally(IJsEnvironment js, CustomAction action, InstanceActionExecution requestData)
        {
            // With no portal script there is no local result. In Qatalog mode the result then
            // stays null until Execute swaps in the empty result.
            if (string.IsNullOrEmpty(action.PortalScript))
                return null;
            string script = CustomActionScriptHelper.PrepareCO2FindScript(action.PortalScript);
            Logger.Debug("Execute action locally:\n" + script);
            string function = "customAction = function() {\n" + script + "; \nreturn true;}; customAction();";
            
            js.OnlyLocally();
            js.SetActionRequestParams(requestData);
            js.Execute(function);
            // The outcome is read from p.actions.getExecutionResult. A value that is not a
            // CustomActionResult becomes null.
            js.Execute("customActionResult = p.actions.getExecutionResult();");
            CustomActionResult actionResult = js.GetValueFor("customActionResult") as CustomActionResult;
            
            // The custom converter is used only to write the result to the debug log.
            var settings  = new JsonSerializerSettings { Converters = { new CustomActionResultConverter() } };
            Logger.Debug("Execute action locally result:\n" + JsonConvert.SerializeObject(actionResult ?? EmptyActionResult, Formatting.None, settings));
            return actionResult;
        }

        private CustomActionResult ExecuteServerPartForCustomAction(IJsEnvironment js, CustomAction action,
            InstanceActionExecution requestData)
        {
            try
            {
                // A new record not yet on the server, with a negative CiId, is created first from
                // its dynamic parameters. When the status is Created, the request's CiId becomes
                // the server id; with any other status the negative id is sent on unchanged.
                if (requestData.Inserted && requestData.CiId < 0)
                {
                    CustomInstanceValueHolder valueHolder = ToCustomInstanceValueHolder(requestData);
                    CustomInstance instance = _instanceController.GetInstanceBy(valueHolder);
                    ResourceOperationResult result = _instanceController.CreateInstanceSync(instance,
                        requestData.ParentCoId, requestData.ParentCiId, requestData.ParentFieldId ?? -1,
                        requestData.ViewId ?? -1);
                    if (result.Status == Statuses.ResourceAccess.Created)
                        requestData.CiId = (int)result.Id;
                }
                return ExecuteServerPartForCustomAction(requestData);
            }
            catch (ResourceOperationResultException x)
            {
                // Failures from creating the record or from the action call both land here. The
                // portal script runs locally only in Default mode and only for UnknownError or
                // Unavailable; every other case rethrows.
                if ((action.Options?.MC?.Exec).GetValueOrDefault() == MCExec.Default && 
                    x.Value?.Status is Statuses.ResourceAccess.UnknownError or Statuses.ResourceAccess.Unavailable)
                {
                    return ExecuteActionLocally(js, action, requestData);
                }
                throw;
            }
        }

        private CustomInstanceValueHolder ToCustomInstanceValueHolder(InstanceActionExecution requestData)
            => new ()
            {
                Id = requestData.CiId.GetValueOrDefault(int.MinValue),
                CoId = requestData.CoId,
                Inserted = requestData.Inserted,
                DynamicParamsValueHolders = GetValueHoldersFrom(requestData.DynamicParams, _fieldController.GetCustomFields(requestData.CoId))
            };

        private IList<CustomFieldValueHolder> GetValueHoldersFrom(IList<RequestDynamicParam> dynParams, IList<ICustomField> fields)
        {
            List<CustomFieldValueHolder> result = new ();
            // A null parameter list gives an empty result. Each parameter takes its alias and type
            // from the field with the same id, falling back to its own alias and to Text. The
            // visible value falls back to the text of the value.
            foreach (var param in dynParams ?? new List<RequestDynamicParam>())
            {
                result.Add(new CustomFieldValueHolder
                {
                    DynParamId = param.Id.GetValueOrDefault(),
                    FieldAlias = (fields?.FirstOrDefault(x => x.Id == param.Id))?.Alias ?? param.Alias,
                    FieldType = fields?.FirstOrDefault(x => x.Id == param.Id)?.FieldType ?? CustomFieldType.Text,
                    FieldValue = $"{param.Value}",
                    FieldVisibleValue = string.IsNullOrEmpty(param.VisibleValue) ? $"{param.Value}" : param.VisibleValue,
                });
            }
            return result;
        }

        /// <summary>
        /// Method executes <paramref name="action"/> `ResponseScript`.
        /// </summary>
        /// <param name="js">The js instance to use for execution.</param>
        /// <param name="action">The action that has to be executed.</param>
        /// <param name="actionResult">The result of the action execution.</param>
        /// <returns>The response script execution result.</returns>
        private CustomActionResult ExecuteResponseScript(IJsEnvironment js, CustomAction action, CustomActionResult actionResult)
        {
            // Returns the result unchanged when there is no response script or no result to show
            // it.
            if (string.IsNullOrEmpty(action.ResponseScript) || actionResult == null)
                return actionResult;
            // The result is handed to the script as p.response before the script runs.
            js.ChangeValueFor("customActionExecutionResult", actionResult);
            js.Execute("p.response = customActionExecutionResult");
            string script = CustomActionScriptHelper.PrepareCO2FindScript(action.ResponseScript);
            string function = "customAction = function() {\n" + script + "; \nreturn true;}; customAction();";
            js.OnlyLocally();
            // A false from the response script discards the result in favour of the empty one. Its
            // Saved is false and its Target is none, so no presave removal or view marking
            // follows.
            return js.CalculateFunction(function) ? actionResult : EmptyActionResult;
        }

        /// <summary>
        /// Parses the options string in the CustomActionResult and passes a dictionary to HandleOptions.
        /// </summary>
        private void ParseAndHandleOptions(CustomActionResult actionResult)
        {
            if (string.IsNullOrEmpty(actionResult?.Options))
                return;
            try
            {
                // Options holds a JSON object text. Errors from parsing or handling are logged and
                // not thrown, so the force-sync step still runs.
                var jObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(actionResult.Options);
                HandleOptions(jObject);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message + " " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Handles actions based on the options provided, such as "removed_record".
        /// </summary>
        private void HandleOptions(Dictionary<string, object> options)
        {
            if (options.TryGetValue("removed_record", out var removedRecord))
            {
                // Newtonsoft leaves nested objects as JObject inside an object-typed dictionary,
                // so removed_record is acted on only when its value is a JSON object.
                if (removedRecord is JObject removedRecordObject)
                {
                    HandleRemovedRecord(removedRecordObject);
                }
            }
        }

        /// <summary>
        /// Handles and deserializes "removed_record" option and performs corresponding actions.
        /// </summary>
        private void HandleRemovedRecord(JObject jObject)
        {
            try
            {
                var value = ((JToken)jObject).ToObject<Dictionary<string, object>>();
                // Both modelAlias and recordId must be present. If either is missing, nothing is
                // deleted.
                if (value.TryGetValue("modelAlias", out var modelAlias)
                    && value.TryGetValue("recordId", out var recordId))
                {
                    // Both values are turned into text first, so JSON strings and numbers take the
                    // same path through ToNumeric.
                    var coId = $"{modelAlias}".ToNumeric();
                    var ciId = $"{recordId}".ToNumeric();

                    _instanceController.DeleteInstance(coId, ciId);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in HandleRemovedRecord: " + ex.Message + " " + ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Parses the mc_force_sync field in the CustomActionResult.
        /// </summary>
        private void ParseAndHandleMcForceSync(CustomActionResult actionResult)
        {
            // A null result or a null list gives no iterations.
            foreach (CSyncScope s in actionResult?.McForceSync ?? new List<CSyncScope>())
            {
                // A scope needs a positive CoId and at least one id. Otherwise it is only logged
                // as a format error.
                if (s.CoId > 0 && s.Ids.Any())
                {
                    try
                    {
                        // Unlike the base class's background sync, this runs in the caller's
                        // thread, one scope at a time. A failing scope is logged, and the loop
                        // moves on to the next one.
                        _instanceController.SyncInstancesForSync(s.Ids, s.CoId, RecordsLimit);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("mc_force_sync sync error: " + ex.Message + " " + ex.StackTrace, ex);
                    }
                }
                else Logger.Error("mc_force_sync parse error: invalid data format");
            }
        }
    }
}
