/*
 * Mutable entry holding a GeoJSON object type with its display text and hint.
 */
using GeoJson.Net;

namespace Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

public class GeoObjectContextItem
{
	public GeoJSONObjectType Type { get; set; }
	public string Text { get; set; }
	public string Hint { get; set; }
}
