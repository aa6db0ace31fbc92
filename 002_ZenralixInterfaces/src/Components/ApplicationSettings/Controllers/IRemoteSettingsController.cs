/*
 * Controller for remote settings. SyncRemoteSettings returns nothing, while SyncRemoteSettingsSync
 * returns a ResourceOperationResult the caller can check. Both sit beside the inherited
 * resource-status events.
 */
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;

namespace Zenralix.Interfaces.Components.ApplicationSettings.Controllers
{
    public interface IRemoteSettingsController : IControllerEventHandler
    {
        IRemoteSettingsReadOnly GetRemoteSettings();

        void SyncRemoteSettings();

        ResourceOperationResult SyncRemoteSettingsSync();
    }
}
