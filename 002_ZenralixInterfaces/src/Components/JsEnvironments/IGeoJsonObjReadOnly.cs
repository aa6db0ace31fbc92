using System.Collections.Generic;
using GeoJson.Net.Feature;

namespace Zenralix.Interfaces.Components.JsEnvironments;

/// <summary>
/// Read access to a map's feature collection and its legend structure (sections and groups).
/// </summary>
public interface IGeoJsonObjReadOnly
{
	FeatureCollection FeatureCollection { get; }
	IReadOnlyList<Feature> Features { get; }
	IReadOnlyList<IDictionary<string, object>> Sections { get; }
	IReadOnlyList<IDictionary<string, object>> Groups { get; }

	/// <summary>
	/// Properties given to a point drawn on the map; empty when the collection sets none.
	/// </summary>
	IReadOnlyDictionary<string, object> PointDefaults { get; }
	/// <summary>
	/// Properties given to a line drawn on the map; empty when the collection sets none.
	/// </summary>
	IReadOnlyDictionary<string, object> LineDefaults { get; }
}
