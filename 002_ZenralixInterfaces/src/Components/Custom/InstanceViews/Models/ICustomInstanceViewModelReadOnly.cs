/*
 * Defines read-only queries over stored views. Grid lookups take a coId, a view id and a
 * conditions filter. Related lookups take the parent record and its coId, and optionally a parent
 * field. Records in a view come back either as groups or as the items of one group, where groupId
 * 0 is the default. timeSec defaults to 0.
 */
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.InstanceViews.Models;

public interface ICustomInstanceViewModelReadOnly
{
    public IList<CustomInstanceView> GetSpecifiedInstanceViews(IList<int> ids, int coId);


    public CustomInstanceView GetGridInstanceView(int coId, int viewId, string conditions, string query = null, long timeSec = 0);


    public CustomInstanceView GetRelatedInstanceView(int id, int coId, int parentCiId, int parentCoId,
        int parentFieldId = 0, string query = null, long timeSec = 0);


    public IList<CustomInstanceView> GetRelatedInstanceViews(int id, int coId, int parentCiId, int parentCoId,
        string query = null, long timeSec = 0);


    public IList<CustomInstanceViewGroup> GetInstancesGroupsFromView(int coId, int viewId, string conditions, long timeSec = 0);


    public IList<CustomInstanceViewGroupItem> GetInstancesFromView(int coId, int viewId, string conditions, int groupId = 0, long timeSec = 0);


    public IList<int> GetInstancesFromViews(int coId);


    /// <summary>
    /// Returns the smallest record time in the filtered view, optionally within one group.
    /// </summary>
    public long GetMinInstanceTime(int coId, int viewId, string conditions, int groupId = 0);


    /// <summary>
    /// Counts records in the filtered view, optionally narrowed by query and group.
    /// </summary>
    public int GetInstancesCount(int coId, int viewId, string conditions, string query = null, int groupId = 0);
}
