using System;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;

namespace Zenralix.Interfaces.Components.JsEnvironments;

/// <summary>
/// Creates the map document for a map view from its GeoJSON text.
/// </summary>
public interface IGeoJsonCreator
{
	/// <summary>
	/// embeddedCoId and recordId name the record the map is shown for, parentFormId the form that
	/// holds it. The callbacks let scripts refresh the map (updateCache), rebuild its cache
	/// (rebuildCache) and highlight a feature (highlightFeature: id, on or off).
	/// </summary>
	IGeoJson Create(string geoJson, int coId, CustomView customView, int embeddedCoId, int recordId,
		int parentFormId, Func<IGeoJsonObjReadOnly, bool> updateCache, Func<IGeoJsonObjReadOnly, bool> rebuildCache,
		Action<string, bool> highlightFeature);
}
