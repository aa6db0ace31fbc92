/*
 * Writable GeoJSON store built on the read-only view. CreateNewGeoJson returns the new int id, and
 * the model keeps feature collections added offline or retrieved remotely and saves single
 * elements.
 */
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Beans;
using GeoJson.Net.Feature;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Models;

public interface IGeoJsonsModel : IGeoJsonsModelReadOnly {
	int CreateNewGeoJson();
	
	void AddLocalGeoJson(int offlineId, IList<FeatureCollection> featureCollections);

	void SaveRetrievedGeoJson(int id, IList<FeatureCollection> featureCollections);
	
	void SyncLocalGeoJson(int oldGeoJsonId, int newGeoJsonId, IList<FeatureCollection> featureCollections);

	void SaveGeoElement(GeoObjectElement geoObjectElement);

	void ClearLocal();
}
