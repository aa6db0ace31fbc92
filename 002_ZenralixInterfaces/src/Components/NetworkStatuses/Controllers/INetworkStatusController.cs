/*
 * Controller access to network statuses: the model, the full list or one status by code, and a
 * sync call.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.NetworkStatuses.Models;

namespace Zenralix.Interfaces.Components.NetworkStatuses.Controllers;

public interface INetworkStatusController : IControllerEventHandler
{
    INetworkStatusModelReadOnly GetNetworkStatusModel();

    IList<NetworkStatus> GetNetworkStatuses();
    /// <summary>
    /// Same lookup as INetworkStatusModelReadOnly.GetNetworkStatusBy, keyed by the numeric code.
    /// </summary>
    NetworkStatus GetNetworkStatusBy(int code);
    
    void SyncNetworkStatus();
}
