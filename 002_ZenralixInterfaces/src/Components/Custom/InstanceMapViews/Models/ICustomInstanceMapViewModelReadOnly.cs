/*
 * Read-only map view lookup. Both getters return nullable results, and the sorted one needs
 * conditions and map layers besides coId and viewId.
 */
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Dao;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models;

public interface ICustomInstanceMapViewModelReadOnly {
	CustomInstanceMapView? GetBy( int coId, int viewId );

	CustomInstanceMapViewSorted? GetSortedBy( int coId, int viewId, string conditions, string mapLayers );
}
