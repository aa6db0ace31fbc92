/*
 * Defines storage for saved views. Grid views are addressed by id, coId, a conditions string and
 * an optional query. Related views are addressed by id, coId, the parent record and its coId, with
 * an optional parent field and query. Insert stores a view with its conditions, its query and the
 * time of its last sync. The getters, removals, status setter and reliability setters then find
 * rows by those same keys. ClearTable empties the whole store.
 */
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Dao;

public interface ICustomInstanceViewDao
{
    public void Insert(CustomInstanceView data, int coId, string conditions, string query, long timeOfLastSync);


    public void RemoveGrid(int id, int coId, string conditions, string query = null);


    public void RemoveRelated(int id, int coId, int parentCiId, int parentCoId, int parentFieldId = 0,
        string query = null);


    public CustomInstanceView GetRelated(int id, int coId, int parentCiId, int parentCoId, int parentFieldId = 0, string query = null);


    public IList<CustomInstanceView> GetRelatedList(int id, int coId, int parentCiId, int parentCoId, string query = null);


    public CustomInstanceView GetGrid(int id, int coId, string conditions, string query = null);


    public IList<CustomInstanceView> GetGridList(int coId);


    public void SetStatusToGrid(int id, int coId, string conditions, string query, InstanceViewStatuses status);


    public void SetReliable(int id, int coId, bool isReliable);


    public void SetReliable(int coId, bool isReliable);


    public void ClearTable();
}
