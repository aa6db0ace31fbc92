/*
 * Storage contract for users: insert one, fetch one by id or all as a list, and clear the table.
 */
using System.Collections.Generic;

using Zenralix.Interfaces.Components.Users.Models.Beans;

namespace Zenralix.Interfaces.Components.Users.Models.Dao
{
    public interface IUserDao
    {
        void Insert(IUser data);

        IUser Get(int id);

        IList<IUser> GetList();

        void ClearTable();
    }
}
