/*
 * Writable map view model. One Set stores a plain view, and the other stores a sorted view under
 * its coId, viewId, conditions and map layers.
 */
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Dao;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models;

public interface ICustomInstanceMapViewModel : ICustomInstanceMapViewModelReadOnly {
	void Set( CustomInstanceMapView mapView );

	void Set( int coId, int viewId, string conditions, string mapLayers, CustomInstanceMapViewSorted mapView );
}
