/*
 * Table storage for CustomPrivilege rows: insert one, get by integer id, list all, clear.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Privileges.Models.Dao
{
    public interface ICustomPrivilegeDao
    {
        void Insert(CustomPrivilege data);
        
        CustomPrivilege Get(int id);
        
        IList<CustomPrivilege> GetList();
        
        void ClearTable();
    }
}
