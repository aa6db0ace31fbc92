/*
 * Storage for SlSite rows: insert, get by id with a nullable result, list all and clear the table.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.SlSites.Models.Dao {
    public interface ISlSiteDao {
        void Insert(SlSite data);
        SlSite? Get(int id);
        IList<SlSite> GetList();
        void ClearTable();
    }
}
