/*
 * Drives GeoJSON work for geo fields: creating a GeoJSON for a custom object's field, syncing,
 * reading and caching feature collections, and editing elements. Editing covers associating,
 * updating, removing, breaking, merging and reparenting. Mutating calls report through
 * ResourceOperationResult, while GetGeoJson returns the collections directly.
 */
using GeoJson.Net.Feature;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers;

public interface IGeoJsonController {
	ResourceOperationResult CreateNewGeoJson(int customObjectId, int fieldId);
	
	ResourceOperationResult SyncGeoJson(int id);
	
	IList<FeatureCollection> GetGeoJson(int id);

	ResourceOperationResult SaveToRemote(FeatureCollection featureCollection);

	ResourceOperationResult SaveDrawingCollectionToRemote(IList<FeatureCollection> featureCollections);

	ResourceOperationResult CacheGeoJson(int geoJsonId, IList<FeatureCollection> featureCollections);

	/// <summary>
	/// The parent is nullable, so an element can be associated with no parent record; force
	/// defaults to false.
	/// </summary>
	ResourceOperationResult Associate(IGeoElement geoElement, AssociatableRecord record, ParentRecord? parent, bool force = false);

	ResourceOperationResult Remove(int dataId, IList<int> parentDataIds);

	ResourceOperationResult Update(IAssociatedElement element);

	ResourceOperationResult LineBreak(int geoJsonId, IGeoElement line, int lineParentId, Coordinates coordinates);

	/// <summary>
	/// Both parent requests take a child id and a list of parent data ids within one GeoJSON.
	/// </summary>
	ResourceOperationResult RequestAddParents(int geoJsonId, int childId, IList<int> parentDataIds);

	ResourceOperationResult RequestRemoveFromParents(int geoJsonId, int childId, IList<int> parentDataIds);

	ResourceOperationResult CreateNotDrawingElement(int geoJsonId, IGeoElement geoElement);
	
	/// <summary>
	/// Break takes one segment data id, while Merge takes a list of them; both work around a single
	/// point data id.
	/// </summary>
	ResourceOperationResult Break(int geoJsonId, int pointDataId, int segmentDataId);

	ResourceOperationResult Merge(int geoJsonId, int pointDataId, IList<int> segmentDataIds);
}
