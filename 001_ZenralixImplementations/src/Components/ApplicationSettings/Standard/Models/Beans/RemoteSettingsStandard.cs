using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;

namespace Zenralix.Implementations.Components.ApplicationSettings.Standard.Models.Beans;

/// <summary>
/// Settings from mobile_clients/settings. A new instance holds the defaults of RemoteSettings,
/// which stand in until the server's settings have been fetched.
/// </summary>
[DataContract]
public class RemoteSettingsStandard : RemoteSettings
{
}
