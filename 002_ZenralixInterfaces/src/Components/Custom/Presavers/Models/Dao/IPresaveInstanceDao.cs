/*
 * Storage for PresaveInstance rows, read by coId and ciId or by status. Deletes also key on the
 * parent's coId, ciId and field id. Get by status takes no record key at all.
 */
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Presavers.Models.Dao
{
    public interface IPresaveInstanceDao
    {
        void ClearTables();
        
        void Insert(PresaveInstance instance);
        IList<PresaveInstance> Get(int coId, int ciId);
        IList<PresaveInstance> Get(PresaveStatuses status);
        void Delete(int coId, int ciId, int parentCoId, int parentCiId, int parentFieldId);
        /// <summary>
        /// In PresaveStatuses, Changed and Unsaved equal WereChanges (1), and new_, CREATED and
        /// NotForPost equal Default (0).
        /// </summary>
        void Delete(int coId, int ciId, int parentCoId, int parentCiId, int parentFieldId, PresaveStatuses status);
        void DeleteAll(int coId, int ciId);
        /// <summary>
        /// Returns integer ids for one coId beneath a given parent record field.
        /// </summary>
        IList<int> GetNewInstances(int coId, int parentCoId, int parentCiId, int parentFieldId);
    }
}
