/*
 * Read access to GeoJSON data: GetInfo and GetElement return nullable values, while GetGeoJson
 * returns the feature collections for a GeoJSON id.
 */
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Beans;
using GeoJson.Net.Feature;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Custom.GeoJsons.Models;

public interface IGeoJsonsModelReadOnly {
	GeoObjectInfo? GetInfo(int geoJsonId);
	
	GeoObjectElement? GetElement(int id);
	
	IList<FeatureCollection> GetGeoJson(int geoJsonId);
}
