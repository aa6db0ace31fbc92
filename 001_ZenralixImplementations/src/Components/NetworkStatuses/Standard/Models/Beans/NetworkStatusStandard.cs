using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.NetworkStatuses.Models;

namespace Zenralix.Implementations.Components.NetworkStatuses.Standard.Models.Beans;

/// <summary>
/// One entry of the server's network_statuses list: a status code and its text.
/// </summary>
[DataContract]
public class NetworkStatusStandard : NetworkStatus
{
}
