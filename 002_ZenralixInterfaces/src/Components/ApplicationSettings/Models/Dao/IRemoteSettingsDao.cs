/*
 * Per-user storage of RemoteSettings: insert and get are keyed by userId, and ClearTable drops the
 * rows of all users.
 */
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;

namespace Zenralix.Interfaces.Components.ApplicationSettings.Models.Dao
{
    public interface IRemoteSettingsDao
    {
        void ClearTable();

        void Insert(int userId, RemoteSettings remoteSettings);

        RemoteSettings Get(int userId);
    }
}
