/*
 * A read-only update interval plus ping and network-speed address strings.
 */
namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface INetworkStatusServiceSettings
    {
        int UpdateIntervalMin { get; }

        string PingAddress { get; }

        string NetworkSpeedAddress { get; }
    }
}
