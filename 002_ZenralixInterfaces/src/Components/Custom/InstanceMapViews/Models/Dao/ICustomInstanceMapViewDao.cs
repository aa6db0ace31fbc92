/*
 * Persists map views in two tables: plain views keyed by coId and viewId, and sorted views keyed
 * also by conditions and map layer strings. Each table has its own insert, get, remove and clear,
 * and both getters return nullable results.
 */
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Dao;

public interface ICustomInstanceMapViewDao {
	void Insert( CustomInstanceMapView mapView );

	CustomInstanceMapView? Get( int coId, int viewId );

	void Remove( int coId, int viewId );

	void ClearTable();

	void InsertSorted( CustomInstanceMapViewSorted mapView );

	CustomInstanceMapViewSorted? GetSorted( int coId, int viewId, string conditions, string mapLayers );

	void RemoveSorted( int coId, int viewId, string conditions, string mapLayers );

	void ClearSortedTable();
}
