/*
 * Produces an IActionExecutionLogic through its single Create method.
 */
namespace Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics
{
    public interface IActionExecutionLogicFactory
    {
        IActionExecutionLogic Create();
    }
}
