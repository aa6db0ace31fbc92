using System.Collections.Generic;
using Zenralix.Interfaces.Components.Users.Models;
using Zenralix.Interfaces.Components.Users.Models.Beans;
using Zenralix.Interfaces.Components.Users.Models.Dao;

namespace Zenralix.Implementations.Components.Users.Standard.Models;

/// <summary>
/// The server's user list in the database, with its hash in the settings.
/// </summary>
public class UserModelStandard : IUserModel
{
    private readonly IUserDao _dao;
    private readonly IUsersConfig _usersConfig;
    /// <summary>
    /// A single lock, so readers never see the table between the clear and the refill.
    /// </summary>
    private readonly object _locker = new();

    public UserModelStandard(IUserDao dao, IUsersConfig usersConfig)
    {
        _dao = dao;
        _usersConfig = usersConfig;
    }

    public string Hash
    {
        get => _usersConfig.UsersHash;
        set => _usersConfig.UsersHash = value;
    }

    public void SetUsers(IList<IUser> users)
    {
        lock (_locker)
        {
            // Replaces rather than merges, so a user missing from the new list is gone. An
            // exception midway leaves a partial table.
            _dao.ClearTable();
            foreach (var user in users)
            {
                _dao.Insert(user);
            }
        }
    }

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public IUser GetUserBy(int id)
    {
        lock (_locker)
        {
            return _dao.Get(id);
        }
    }

    public bool ContainsUser(int id)
    {
        // Reads the whole row just to test that it exists.
        return GetUserBy(id) != null;
    }

    public IList<IUser> GetAvailableUsers()
    {
        lock (_locker)
        {
            return _dao.GetList();
        }
    }
}
