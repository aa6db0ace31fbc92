using System.Collections.Generic;
using GeoJson.Net.Feature;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;

namespace Zenralix.Interfaces.Components.JsEnvironments;

/// <summary>
/// A map's GeoJSON document as scripts and the map presenter share it: the features, the
/// selection, the target of a draw action and the map's appearance options.
/// </summary>
public interface IGeoJson
{
	IGeoJsonObjReadOnly GeoJsonObj { get; }
	AppearanceOptions AppearanceOptions { get; }
	bool IsDrawEnabled { get; }

	/// <summary>
	/// Where the map was last touched; null when unknown.
	/// </summary>
	Coordinates? TouchCoordinates { get; set; }
	/// <summary>
	/// Id of the feature a draw action works on; null when there is none.
	/// </summary>
	string TargetFeatureId { get; }
	string SelectedFeatureId { get; }
	/// <summary>
	/// Edit handle of the selected feature, -1 when none. Even numbers are vertices, odd numbers
	/// the midpoints between them.
	/// </summary>
	int SelectedVertexIndex { get; }

	/// <summary>
	/// Puts this object into the script context as the current map ("p.this").
	/// </summary>
	void FillContext(IJsEnvironment jsEnvironment);

	void SetTargetFeature(string id);
	void ClearTarget();
	void SelectFeature(string featureId);
	void SelectFeatureVertex(int vertexIndex, Coordinates vertexCoordinates);
	void DeselectFeature();

	/// <summary>
	/// The feature as nested dictionaries (the shape scripts see), or null when it is not found.
	/// </summary>
	IDictionary<string, object> GetFeature(string id);
	/// <summary>
	/// Adds a drawn feature, or replaces the one with the same id, and makes it the target of a
	/// create action.
	/// </summary>
	void AddOrUpdateFeature(Feature feature);
	/// <summary>
	/// Replaces the geometry of a feature with new points, keeping its properties; a point uses
	/// only the first coordinate.
	/// </summary>
	void UpdatePoints(string id, IList<Coordinates> coordinates);
	/// <summary>
	/// Removes a feature as a delete action; false when it was not found.
	/// </summary>
	bool DeleteFeature(string id);
	/// <summary>
	/// Sets the current draw action; None ends it.
	/// </summary>
	void SetAction(MapDrawAction drawAction);
}
