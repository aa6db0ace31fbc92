/*
 * Stores PrivilegeHash rows. Insert takes a whole list at once, GetList reads them all back, and
 * ClearTable empties them.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Privileges.Models.Dao
{
    public interface ICustomPrivilegeHashDao
    {
        void Insert(IList<PrivilegeHash> data);
        
        IList<PrivilegeHash> GetList();

        void ClearTable();
    }
}
