/*
 * Runs one custom action against a JS environment with the given request data and returns a
 * CustomActionResult. The factory below produces instances of this logic.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments;

namespace Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics
{
    public interface IActionExecutionLogic
    {
        CustomActionResult Execute(IJsEnvironment js, CustomAction action, InstanceActionExecution requestData);
        
    }
}
