/*
 * Chooses which action execution logic to build from the CoEngine value in the remote settings.
 * Create reads the setting again on every call, so a changed remote value takes effect for the
 * next logic built. The controllers received in the constructor are handed on to whichever logic
 * is chosen.
 */
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;

namespace Zenralix.Implementations.Components.BusinessLogics.ActionExecutionLogics.Standard;

public class ActionExecutionLogicFactoryStandard : IActionExecutionLogicFactory
{
    private readonly ICustomFieldController _fieldController;
    private readonly ICustomInstanceController _instanceController;
    private readonly ICustomInstanceViewController _instanceViewController;
    private readonly IPresaveInstanceResource _presaveInstanceResource;
    private readonly IRemoteSettingsController _remoteSettingsController;

    public ActionExecutionLogicFactoryStandard(
        ICustomFieldController fieldController,
        ICustomInstanceController instanceController,
        ICustomInstanceViewController instanceViewController,
        IPresaveInstanceResource presaveInstanceResource,
        IRemoteSettingsController remoteSettingsController)
    {
        _fieldController = fieldController;
        _instanceController = instanceController;
        _instanceViewController = instanceViewController;
        _presaveInstanceResource = presaveInstanceResource;
        _remoteSettingsController = remoteSettingsController;
    }
    
    /// <summary>
    /// The test is strict: a CoEngine of 2.0 gives the Plasticine logic, the only one that also
    /// receives the field controller, while exactly 1.0 or anything lower gives the standard logic.
    /// </summary>
    public IActionExecutionLogic Create()
    {
        var coEngine = GetCoEngine();
        if (coEngine > 1.0f)
        {
            return new PlasticineActionExecutionLogicStandard(
                _fieldController, _instanceController,
                _instanceViewController, _presaveInstanceResource,
                _remoteSettingsController);
        };
        return new ActionExecutionLogicStandard(_instanceController,
            _instanceViewController, _presaveInstanceResource, _remoteSettingsController);
    }
    
    /// <summary>
    /// Any exception while reading the settings yields 1, which is not above 1.0, so Create then
    /// builds the standard logic.
    /// </summary>
    private float GetCoEngine()
    {
        try
        {
            return _remoteSettingsController.GetRemoteSettings().CoEngine;
        }
        catch
        {
            return 1f;
        }
    }
}
