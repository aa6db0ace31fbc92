/*
 * Stores IGeoObjectDto rows, found by id or by offline id, with InsertOrUpdate beside plain
 * Insert.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Dao;

public interface IGeoObjectsDao {
	void Insert(IGeoObjectDto dto);

	void InsertOrUpdate(IGeoObjectDto dto);

	IGeoObjectDto Get(int id);

	IGeoObjectDto GetOffline(int offlineId);

	int GetNextId();

	IList<IGeoObjectDto> GetList();

	void Remove(int id);

	void ClearTable();
}
