/*
 * Persists custom field definitions grouped by custom object id. Every call except ClearTable
 * takes a coId, and Get looks a field up by id or by alias.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Dao;

public interface ICustomFieldDao {
	void Insert(ICustomField data, int coId);
	
	void InsertAll(IList<ICustomField> data, int coId);
	
	ICustomField Get(int id, int coId);
	
	ICustomField Get(string alias, int coId);
	
	IList<ICustomField> GetList(int coId);
	
	void Remove(int coId);
	
	void ClearTable();
}
