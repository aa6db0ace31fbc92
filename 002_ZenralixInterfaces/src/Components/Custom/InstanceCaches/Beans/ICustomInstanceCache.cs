/*
 * Read-only view of a saved instance cache. Size is text rather than a number, and CachingIds
 * lists the CachingIdsData entries it holds.
 */
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.InstanceCaches.Beans;

public interface ICustomInstanceCache {
	int Id { get; }
	
	string Name { get; }
	
	DateTime CreatedAt { get; }
	
	string Size { get; }
	
	InstanceCacheStatus Status { get; }

	IList<CachingIdsData> CachingIds { get; }
	
	InstanceCacheType Type { get; }
}
