using Zenralix.Implementations.Components.BusinessLogics.ActionExecutionLogics.Standard;
using Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics;
using Zenralix.Interfaces.DependencyInjection;

namespace Streamline.Tests.Support;

internal sealed partial class AppHost
{
    /// <summary>
    /// The last binding of StreamlineBuilder.Build, after the JS environment's: the factory of the
    /// logic that runs a custom action's client script and server part.
    /// </summary>
    private static void BindScripts(IDependencyInjection instance)
    {
        instance.AddBinding(typeof(IActionExecutionLogicFactory), typeof(ActionExecutionLogicFactoryStandard));
    }
}
