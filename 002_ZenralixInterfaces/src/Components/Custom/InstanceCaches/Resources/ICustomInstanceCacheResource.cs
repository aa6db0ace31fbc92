/*
 * Manages saved instance caches and exposes UpdateCachesEvent to listeners. Save builds a cache
 * from its name, size, caching ids, status and type. Update takes an existing cache item together
 * with new caching ids.
 */
using System;
using Zenralix.Interfaces.Components.Custom.InstanceCaches.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.InstanceCaches.Resources;

public interface ICustomInstanceCacheResource {
	/* For Instances in any view: the cache was updated in db */
	event EventHandler UpdateCachesEvent;
	
	IList<ICustomInstanceCache> GetList();
	
	ICustomInstanceCache Get(int id);
	
	ICustomInstanceCache Get(string name);
	
	void Delete(int id);
	
	void Save(string name, string size, IList<CachingIdsData> cachingIds, InstanceCacheStatus status, InstanceCacheType type);
	
	void Update(ICustomInstanceCache cacheItem, IList<CachingIdsData> newCachingIds);
}
