/*
 * Runs a custom action for one record and then applies what its result asks for. Execute first
 * evaluates the action's client script in the supplied JS environment. If that script sets no
 * result and its check does not come back false, the request goes to the server through the
 * instance controller. ProcessResult then clears pre-saved data after a save, marks the affected
 * views unreliable, and starts a background sync of the records the result lists. A derived class
 * overrides Execute and ProcessResult and reuses the protected server call, the logger and the
 * instance controller.
 */
using Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Globals;


namespace Zenralix.Implementations.Components.BusinessLogics.ActionExecutionLogics.Standard
{
    /// <summary>
    /// The action execution logic standard.
    /// </summary>
    public class ActionExecutionLogicStandard : IActionExecutionLogic
    {
        protected static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<ActionExecutionLogicStandard>();
        /// <summary>
        /// Protected so the derived logic can create, load, delete and sync instances through the
        /// same controller.
        /// </summary>
        protected readonly ICustomInstanceController _instanceController;
        private readonly ICustomInstanceViewController _instanceViewController;
        private readonly IPresaveInstanceResource _presaveInstanceResource;
        private readonly IRemoteSettingsController _remoteSettingsController;

        /// <summary>
        /// Gets the limit of records that can be packed in a single sending packet.
        /// </summary>
        protected int RecordsLimit => _remoteSettingsController?.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;

        public ActionExecutionLogicStandard(
            ICustomInstanceController instanceController,
            ICustomInstanceViewController instanceViewController,
            IPresaveInstanceResource presaveInstanceResource,
            IRemoteSettingsController remoteSettingsController)
        {
            _instanceController = instanceController;
            _instanceViewController = instanceViewController;
            _presaveInstanceResource = presaveInstanceResource;
            _remoteSettingsController = remoteSettingsController;
        }

        /// <summary>
        /// Method represents the execution of the Custom Action.
        /// </summary>
        /// <param name="js">The js.</param>
        /// <param name="action">The action.</param>
        /// <param name="requestData"></param>
        /// <returns>The <see cref="CustomActionResult"/>.</returns>
        public virtual CustomActionResult Execute(IJsEnvironment js, CustomAction action, InstanceActionExecution requestData)
        {
            // Stays true when there is no client script, so an action without a script always goes
            // on to the server call.
            bool systemCheck = true;
            CustomActionResult result = null;
            if (!string.IsNullOrEmpty(action?.MobileClientScript))
            {
                // The wrapper ends in return true, so CalculateFunction gives false only if the
                // script returns early with its own false value, and that false blocks the server
                // call.
                string script = "customAction = function() {\n" + action.MobileClientScript + "; \n" +
                                "return true;}; customAction();";
                systemCheck = js.CalculateFunction(script);
                js.Execute("customActionResult = actions.getCustomActionResult();");
                // Reads the result the script set through actions.getCustomActionResult. Any value
                // that is not a CustomActionResult becomes null through the as cast, and then the
                // server call may still run.
                result = js.GetValueFor("customActionResult") as CustomActionResult;
                // The script may have changed the record: the server gets its values as they are now.
                requestData.DynamicParams = requestData.ReadDynamicParams?.Invoke() ?? requestData.DynamicParams;
            }
            

            // For example: no script gives null and true, so the server is called. A script result
            // gives a non-null result, so the server is skipped. A script returning false gives
            // null and false, so nothing runs.
            if (result == null && systemCheck)
            {
                result = ExecuteServerPartForCustomAction(requestData);
            }

            // ProcessResult returns at once on null, so a vetoed run does no presave removal, no
            // view marking and no sync.
            ProcessResult(requestData, result);
            // Callers never get null. When there is no result they get a fresh result with Target
            // none.
            return result ?? new CustomActionResult { Target = "none" };
        }
        

        /// <summary>
        /// Method executes request to Co2 server.
        /// </summary>
        /// <param name="requestData"></param>
        /// <returns>The <see cref="CustomActionResult"/></returns>
        protected CustomActionResult ExecuteServerPartForCustomAction(InstanceActionExecution requestData)
        {
            // Exceptions are not caught here. The derived class catches
            // ResourceOperationResultException around its own call path.
            return _instanceController.ActionExecutionSync(requestData);
        }

        /// <summary>
        /// Method removes presaved data.
        /// </summary>
        /// <param name="requestData"></param>
        private void RemovePresave(InstanceActionExecution requestData)
        {
            Logger.Debug($"Remove presave for coId = {requestData.CoId}, ciId = {requestData.CiId}, " +
                         $"parentCoId = {requestData.ParentCoId}, parentCiId = {requestData.ParentCiId}, " +
                         $"parentFieldId = {requestData.ParentFieldId}");
            // An inserted record with a positive id has only its own presave entry deleted. For
            // example, CiId 5 with Inserted true deletes entry 5 under the given parent, field and
            // parent record.
            if (requestData.CiId != null && requestData.CiId > 0 && requestData.Inserted)
            {
                // The int.MinValue fallback cannot be used here because the condition above
                // already checked that CiId is not null.
                _presaveInstanceResource.Delete(requestData.CoId, requestData.CiId.GetValueOrDefault(int.MinValue),
                    requestData.ParentCoId, requestData.ParentCiId, requestData.ParentFieldId.GetValueOrDefault());
            }
            else if (requestData.ExecBy?.Type == ExecByType.ParentAccordance.GetDescription())
            {
                // Otherwise, for an action run by parent accordance, every new instance pre-saved
                // under this parent record and field is deleted one at a time. The check compares
                // ExecBy.Type with the enum's description text.
                foreach (int newInstanceId in _presaveInstanceResource.GetNewInstances(requestData.CoId, requestData.ParentCoId, requestData.ParentCiId, requestData.ParentFieldId.GetValueOrDefault()))
                {
                    _presaveInstanceResource.Delete(requestData.CoId, newInstanceId,
                        requestData.ParentCoId, requestData.ParentCiId, requestData.ParentFieldId.GetValueOrDefault());
                }
            }
        }

        /// <summary>
        /// Mark/Unmark views as unreliable depending on the target value of custom action result.
        /// </summary>
        /// <param name="actionResult">The a <see cref="CustomActionResult"/>.</param>
        private void MarkViewsUnreliable(CustomActionResult actionResult)
        {
            // Only the view and back targets change reliability. Any other target, including none,
            // leaves the views as they are.
            switch (actionResult.Target)
            {
                case "view":
                    // rule: if we are here, the action is not done in a record form,
                    // so we do not change reliability if the save option was not performed
                    if (!actionResult.Saved)
                        break;
                    // Marks only the one view named by the result as unreliable for this CoId.
                    _instanceViewController.SetReliable(actionResult.CoId, actionResult.ViewId, false);
                    break;
                case "back":
                    if (actionResult.Saved)
                        _instanceViewController.SetReliable(actionResult.CoId, false);
                    break;
            }
        }


        private void ProcessAdditionalInfo(IList<CustomActionAdditionalInfo> additionalInfo)
        {
            // Returns before starting any task when there is nothing to sync.
            if (additionalInfo == null || additionalInfo.Count == 0)
                return;
            
            // The task is started but not awaited, so Execute returns before the sync ends, and
            // the caller never sees exceptions thrown inside it.
            Task.Factory.StartNew(() =>
            {
                foreach (var item in additionalInfo)
                {
                    IList<int> ids;
                    // Keeps an id when there is no local copy, or when the local Time is older
                    // than the listed Time. For example, local 10 against listed 12 is kept, but
                    // 12 against 12 is dropped. Entries without a CoId are skipped.
                    if (item.CoId != null) ids = item.CiId.Select(instance => new 
                    {
                        instance,
                        instanceFull = _instanceController.GetInstanceBy(item.CoId.GetValueOrDefault(), instance.Id)
                    }).Where(a => a.instanceFull == null || a.instanceFull.Time < a.instance.Time).Select(a => a.instance.Id).ToList();
                    else continue;
                
                    if (ids.Count > 0)
                    {
                        // Syncs only the stale ids, packed RecordsLimit at a time. The limit is 15
                        // when remote settings give no value.
                        _instanceController.SyncInstancesForSync(ids, item.CoId.GetValueOrDefault(), RecordsLimit);
                    }   
                }
            });
        }
        
        /// <summary>
        /// Processes action result by this way:
        /// 1. Clear pre-saved instances;
        /// 2. Mark affected views as unreliable;
        /// 3. Synchronize additional instances.
        /// </summary>
        protected virtual void ProcessResult(InstanceActionExecution requestData, CustomActionResult actionResult)
        {
            if (actionResult == null)
                return;
            // Presave data is removed only when the result reports a save. View marking and
            // additional-info sync still run without one.
            if (actionResult.Saved)
                RemovePresave(requestData);
            MarkViewsUnreliable(actionResult);
            
            // Synchronize additional instances if needed
            ProcessAdditionalInfo(actionResult.AdditionalInfo);
        }
    }
}
