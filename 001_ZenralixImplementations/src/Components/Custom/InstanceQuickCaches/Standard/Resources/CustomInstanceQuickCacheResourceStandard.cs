/*
 * Merges incoming id lists into the per-coId store and passes deletes and listing through to the
 * DAO.
 */
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Resources;

namespace Zenralix.Implementations.Components.Custom.InstanceQuickCaches.Standard.Resources;

public class CustomInstanceQuickCacheResourceStandard : ICustomInstanceQuickCacheResource
{
    private readonly ICustomInstanceQuickCacheDao _dao;

    public CustomInstanceQuickCacheResourceStandard(ICustomInstanceQuickCacheDao dao)
    {
        _dao = dao;
    }

    public void Add(IList<QuickCachingIdsData> data)
    {
        // Items are merged one at a time, so repeated coIds in the input build on each other.
        foreach (var item in data)
        {
            Add(item);
        }
    }

    public void Add(QuickCachingIdsData data)
    {
        // Get returns an empty list for an unknown coId, so the first Add stores only the new ids.
        var ids = _dao.Get(data.CoId).CiIds;
        // Union drops duplicates and keeps the stored ids first; stored [1,2] with new [2,3] gives
        // [1,2,3].
        var cachingIds = ids.Union(data.CiIds).ToList();
        _dao.Insert(new QuickCachingIdsData(data.CoId, cachingIds));
    }

    public void Delete(QuickCachingIdsData item)
    {
        _dao.Remove(item);
    }

    public IList<QuickCachingIdsData> GetList()
    {
        return _dao.GetList();
    }
}
