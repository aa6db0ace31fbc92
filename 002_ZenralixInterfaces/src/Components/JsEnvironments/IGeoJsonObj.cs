using System.Collections.Generic;
using GeoJson.Net.Feature;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;

namespace Zenralix.Interfaces.Components.JsEnvironments;

/// <summary>
/// A map's feature collection that can be changed: features are found and replaced by id, and
/// sections and groups are dictionaries found by their "id" and "name" values.
/// </summary>
public interface IGeoJsonObj : IGeoJsonObjReadOnly
{
	bool IsDrawEnabled { get; }
	/// <summary>
	/// Appearance options stored in the collection; null when it has none.
	/// </summary>
	AppearanceOptions Options { get; }

	/// <summary>
	/// Null when no feature has this id; a null id finds nothing.
	/// </summary>
	Feature GetFeature(string id);
	/// <summary>
	/// A null section or id matches any.
	/// </summary>
	Feature GetFeature(string sectionId, string id);
	/// <summary>
	/// Position of the feature in Features, or -1.
	/// </summary>
	int GetFeatureIndex(string id);
	/// <summary>
	/// Replaces the feature with the same id in place, or appends it.
	/// </summary>
	void AddOrReplaceFeature(Feature feature);
	/// <summary>
	/// Replaces all features; null leaves the collection empty.
	/// </summary>
	void SetFeatures(IEnumerable<Feature> features);
	bool RemoveFeature(string id);

	IDictionary<string, object> GetSection(string id, string name = null);
	void AddOrReplaceSection(IDictionary<string, object> section);
	IDictionary<string, object> GetGroup(string sectionId, string id, string name = null);
	void AddOrReplaceGroup(IDictionary<string, object> group);
}
