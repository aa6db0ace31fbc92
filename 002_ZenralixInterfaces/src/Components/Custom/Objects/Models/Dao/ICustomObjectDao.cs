/*
 * Table-level storage for CustomObject rows: insert, lookup by integer id or by alias, full list,
 * removal by id, clearing, and status update.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Objects.Models.Dao
{
    public interface ICustomObjectDao
    {
        void Insert(CustomObject data);
        CustomObject Get(int id);
        CustomObject Get(string alias);
        IList<CustomObject> GetList();
        void Remove(int id);
        void ClearTable();
        
        void UpdateStatus(int id, CustomObjectStatuses status);
    }
}
