/*
 * Transfer settings that can be read and written: the portion size and the header package-info
 * flag.
 */
namespace Zenralix.Interfaces.Components.Network
{
    public interface INetworkSettings
    {
        int PortionSize { get; set; }
        bool HeaderPackageInfo { get; set; }
    }
}
