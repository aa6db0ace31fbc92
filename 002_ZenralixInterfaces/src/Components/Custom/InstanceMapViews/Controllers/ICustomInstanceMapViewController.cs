/*
 * Controls map views of custom object records, keyed by coId and viewId; sorted variants are
 * further keyed by conditions and map layer strings. Local copies are read or stored, and layers
 * or groups are fetched for an area bounded by northeast and southwest points.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.Common.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.InstanceMapViews.Controllers;

public interface ICustomInstanceMapViewController : IControllerEventHandler {
	CustomInstanceMapView? GetLocalBy(int coId, int viewId);
	
	void CreateOrUpdate(int coId, int viewId, DateTime lastSyncTime, IList<MapLayer> mapLayers);

	void UpdateLocalSorted(int coId, int viewId, string conditions, string mapLayers, IList<MapLayer> layers);

	/// <summary>
	/// Returns layers here, or groups in GetMapGroupsSync, as nullable lists over the same area
	/// arguments.
	/// </summary>
	IList<MapLayer>? GetMapLayersSyncDeprecated( int coId, int viewId, string conditions, string mapLayers,
		MapPointParams northEast, MapPointParams southWest );

	IList<MapGroup>? GetMapGroupsSync( int coId, int viewId, string conditions, string mapLayers,
		MapPointParams northEast, MapPointParams southWest );

	/// <summary>
	/// The full sync lets conditions and mapLayers default to null, whereas the diff sync needs
	/// both.
	/// </summary>
	ResourceOperationResult SyncMapSortedFullSync( int coId, int viewId, string? conditions = null,
		string? mapLayers = null );

	ResourceOperationResult SyncMapSortedDiffSync( int coId, int viewId, string conditions, string mapLayers );

	CustomInstanceMapViewSorted? GetLocalSortedBy( int coId, int viewId, string conditions, string mapLayers );

	/// <summary>
	/// Searches with paging by limit and offset, taking the current groups.
	/// </summary>
	IList<MapGroup>? SearchOnMap( int coId, int viewId, string conditions, string mapLayers, string query, int limit, int offset,
		IList<MapGroup> groups );

	/// <summary>
	/// Same search, with an added visibleLayers string list.
	/// </summary>
	IList<MapGroup>? SearchOnMap( int coId, int viewId, string conditions, string mapLayers, string query, int limit, int offset,
		IList<MapGroup> groups, IList<string> visibleLayers );
}
