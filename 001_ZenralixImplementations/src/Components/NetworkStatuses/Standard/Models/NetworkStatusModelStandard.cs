using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.NetworkStatuses.Models;

namespace Zenralix.Implementations.Components.NetworkStatuses.Standard.Models;

/// <summary>
/// Status texts in memory only; they are fetched again after every sign-in.
/// </summary>
public class NetworkStatusModelStandard : INetworkStatusModel
{
    private readonly object _locker = new();
    private IList<NetworkStatus> _networkStatuses = new List<NetworkStatus>();

    public IList<NetworkStatus> GetNetworkStatuses()
    {
        lock (_locker)
        {
            return _networkStatuses.ToList();
        }
    }

    /// <summary>
    /// Null for an unknown code.
    /// </summary>
    public NetworkStatus GetNetworkStatusBy(int code)
    {
        lock (_locker)
        {
            return _networkStatuses.FirstOrDefault(status => status.Code == code);
        }
    }

    public void SetNetworkStatuses(IList<NetworkStatus> networkStatuses)
    {
        lock (_locker)
        {
            _networkStatuses = networkStatuses.ToList();
        }
    }
}
