using Zenralix.Implementations.Components.ApplicationSettings.Standard.Models.Beans;
using Zenralix.Interfaces.Components.ApplicationSettings.Models;
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Dao;

namespace Zenralix.Implementations.Components.ApplicationSettings.Standard.Models;

/// <summary>
/// Remote settings per user, kept in memory once read because many callers ask for them often.
/// </summary>
public class RemoteSettingsModelStandard : IRemoteSettingsModel
{
    private readonly IRemoteSettingsDao _dao;
    private readonly object _locker = new();

    private int _userId;
    private RemoteSettings _remoteSettings;

    public RemoteSettingsModelStandard(IRemoteSettingsDao dao)
    {
        _dao = dao;
    }

    /// <summary>
    /// Never null: without stored settings the defaults are returned. The defaults are not kept,
    /// so settings stored later (or in the database opened later) are still found.
    /// </summary>
    public IRemoteSettingsReadOnly GetRemoteSettings(int userId)
    {
        lock (_locker)
        {
            if (_remoteSettings == null || _userId != userId)
            {
                var stored = _dao.Get(userId);
                if (stored == null)
                {
                    return new RemoteSettingsStandard();
                }

                _userId = userId;
                _remoteSettings = stored;
            }

            return _remoteSettings;
        }
    }

    public void SetRemoteSettings(int userId, RemoteSettings remoteSettings)
    {
        lock (_locker)
        {
            _dao.Insert(userId, remoteSettings);
            _userId = userId;
            _remoteSettings = remoteSettings;
        }
    }
}
