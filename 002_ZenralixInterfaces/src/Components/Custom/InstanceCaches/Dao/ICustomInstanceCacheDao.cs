/*
 * Stores instance caches, fetched by numeric id or by name, removed by id, or cleared altogether.
 */
using Zenralix.Interfaces.Components.Custom.InstanceCaches.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.InstanceCaches.Dao;

public interface ICustomInstanceCacheDao {
	void Insert(ICustomInstanceCache data);

	ICustomInstanceCache Get(int id);
	
	ICustomInstanceCache Get(string name);

	IList<ICustomInstanceCache> GetList();

	void Remove(int id);

	void ClearTable();
}
