/*
 * Asks for the latest VersionInfo for a device id and platform, wrapped in a
 * ResourceOperationResult.
 */
using Zenralix.Interfaces.Components.VersionProviders.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;

namespace Zenralix.Interfaces.Components.VersionProviders
{
    public interface IVersionProvider
    {
        ResourceOperationResult<VersionInfo> GetLatest(string deviceId, OperationSystem osType);
    }
}
