/*
 * Stores settings per user id and hands them back only through the read-only interface.
 */
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;

namespace Zenralix.Interfaces.Components.ApplicationSettings.Models
{
    public interface IRemoteSettingsModel
    {
        IRemoteSettingsReadOnly GetRemoteSettings(int userId);

        void SetRemoteSettings(int userId, RemoteSettings remoteSettings);
    }
}
