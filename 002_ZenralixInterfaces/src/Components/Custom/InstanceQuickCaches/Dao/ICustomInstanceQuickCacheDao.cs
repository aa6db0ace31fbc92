/*
 * Stores quick caching entries, read all at once or one per custom object id, and removed by
 * passing the entry itself.
 */
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Dao;

public interface ICustomInstanceQuickCacheDao {
	void Insert(QuickCachingIdsData item);
	
	IList<QuickCachingIdsData> GetList();
	
	QuickCachingIdsData Get(int coId);

	void Remove(QuickCachingIdsData item);

	void ClearTable();
}
