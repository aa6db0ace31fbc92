/*
 * Read side of the network status model: list all statuses or find one by its numeric code.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.NetworkStatuses.Models;

public interface INetworkStatusModelReadOnly
{
    IList<NetworkStatus> GetNetworkStatuses();
    NetworkStatus GetNetworkStatusBy(int code);
}
