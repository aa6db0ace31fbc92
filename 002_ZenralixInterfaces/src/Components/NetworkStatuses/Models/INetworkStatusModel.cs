/*
 * Writable network status model, adding to the read-only view a way to replace the whole status
 * list.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.NetworkStatuses.Models;

public interface INetworkStatusModel : INetworkStatusModelReadOnly
{
    void SetNetworkStatuses(IList<NetworkStatus> networkStatuses);
}
