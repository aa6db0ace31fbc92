/*
 * Manages quick caching entries; Add takes one entry or a list, and Delete takes the entry itself.
 */
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Resources;

public interface ICustomInstanceQuickCacheResource {
	IList<QuickCachingIdsData> GetList();
	
	void Delete(QuickCachingIdsData item);
	
	void Add(IList<QuickCachingIdsData> data);

	void Add(QuickCachingIdsData data);
}
