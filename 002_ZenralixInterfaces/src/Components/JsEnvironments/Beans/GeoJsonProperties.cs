using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Zenralix.Interfaces.Components.JsEnvironments.Beans;

/// <summary>
/// Drawing settings read from the "properties" of a map's feature collection:
/// <c>"draw": { "enable": true, "point": { ... }, "line": { ... } }</c>. "point" and "line" hold the
/// properties that new drawn points and lines get. Anything missing leaves drawing off and the
/// defaults empty.
/// </summary>
public class GeoJsonProperties
{
	public const string DrawKey = "draw";
	public const string EnableKey = "enable";
	public const string PointKey = "point";
	public const string LineKey = "line";

	public bool IsDrawEnabled { get; }
	public IReadOnlyDictionary<string, object> PointDefaults { get; }
	public IReadOnlyDictionary<string, object> LineDefaults { get; }

	public GeoJsonProperties()
	{
		PointDefaults = new Dictionary<string, object>();
		LineDefaults = new Dictionary<string, object>();
	}

	/// <summary>
	/// Values may be plain dictionaries or JSON objects as left by deserialization; "draw" may
	/// also be a plain boolean.
	/// </summary>
	public GeoJsonProperties(IDictionary<string, object> properties) : this()
	{
		if (properties == null || !properties.TryGetValue(DrawKey, out var drawValue))
		{
			return;
		}

		if (ToValue(drawValue) is bool drawEnabled)
		{
			IsDrawEnabled = drawEnabled;
			return;
		}

		if (ToDictionary(drawValue) is not { } draw)
		{
			return;
		}

		IsDrawEnabled = draw.TryGetValue(EnableKey, out var enable) && ToValue(enable) is true;
		PointDefaults = ToDictionary(draw.TryGetValue(PointKey, out var point) ? point : null)
		                ?? new Dictionary<string, object>();
		LineDefaults = ToDictionary(draw.TryGetValue(LineKey, out var line) ? line : null)
		               ?? new Dictionary<string, object>();
	}

	private static Dictionary<string, object> ToDictionary(object value)
	{
		return ToValue(value) as Dictionary<string, object>;
	}

	/// <summary>
	/// Turns JSON tokens and dictionaries into plain values, dictionaries and arrays.
	/// </summary>
	private static object ToValue(object value)
	{
		return value switch
		{
			JObject jObject => jObject.Properties().ToDictionary(p => p.Name, p => ToValue(p.Value)),
			JArray jArray => jArray.Select(ToValue).ToArray(),
			JValue jValue => jValue.Value,
			IDictionary<string, object> dictionary => dictionary.ToDictionary(p => p.Key, p => ToValue(p.Value)),
			_ => value
		};
	}
}
