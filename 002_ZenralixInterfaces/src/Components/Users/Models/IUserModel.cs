/*
 * Two views of the in-memory user set. IUserModelReadOnly only looks users up by id, tests for an
 * id or lists the available users. IUserModel adds a settable Hash and SetUsers, which replaces
 * the contents.
 */
using System.Collections.Generic;

using Zenralix.Interfaces.Components.Users.Models.Beans;

namespace Zenralix.Interfaces.Components.Users.Models
{
    public interface IUserModel : IUserModelReadOnly
    {
        string Hash { get; set; }
        void SetUsers(IList<IUser> users);
    }

    public interface IUserModelReadOnly
    {
        IUser GetUserBy(int id);
        bool ContainsUser(int id);
        IList<IUser> GetAvailableUsers();
    }
}
