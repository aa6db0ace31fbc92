/*
 * Stores global script items as a whole list; there is no lookup or removal of a single item.
 */
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.GlobalScripts.Dao;

public interface IGlobalScriptsDao {
	void Insert(IList<GlobalScriptsItem> data);
	
	IList<GlobalScriptsItem> GetList();
	
	void ClearTable();
}
