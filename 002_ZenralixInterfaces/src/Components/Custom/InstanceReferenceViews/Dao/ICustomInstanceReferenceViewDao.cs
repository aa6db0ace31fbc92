/*
 * Stores rows of parent coId, referenced coId and sync view id; GetList returns ints for a coId.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.InstanceReferenceViews.Dao;

public interface ICustomInstanceReferenceViewDao {
	void ClearTable();

	IList<int> GetList( int coId );

	void RemoveAllForParent( int coId );

	void Add( int parentCoId, int refCoId, int syncViewId );
}
