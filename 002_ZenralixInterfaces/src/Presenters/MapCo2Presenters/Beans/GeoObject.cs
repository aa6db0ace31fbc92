/*
 * Base map object built from a GeoJSON feature: reads identity, name, fill color, section, group,
 * enabled flag, an optional reference pair and a draggable flag from the feature's properties.
 * Derived point, polygon and polyline types run this constructor first and then read their own
 * keys, reusing the protected key constants and default color.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.Custom.Common.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

public class GeoObject
{
	protected const string DefaultColorHex = "#666666";
	private const string IdKey = "id";
	private const string PNameKey = "p-name";
	private const string FillKey = "fill";
	private const string SectionKey = "section";
	private const string GroupKey = "group";
	protected const string StrokeKey = "stroke";
	protected const string StrokeWidthKey = "stroke-width";
	protected const string StrokeOpacityKey = "stroke-opacity";
	protected const string StrokeDashArrayKey = "stroke-dasharray";
	protected const string EnabledKey = "selected";
	private const string PModelKey = "p-model";
	private const string RefKey = "ref";
	private const string MovableKey = "movable";
	private const string EditableKey = "editable";
	
	public string Id { get; set; }
	public int? ModelId { get; }
	public int? RecordId { get; }
	public string Name { get; set; }
	public string Color { get; set; }
	public bool IsEnabled { get; set; }
	public string Section { get; set; }
	public string Group { get; set; }
	public IdsPair Ref { get; }
	public bool IsDraggable { get; }

	protected GeoObject(Feature feature)
	{
		// One scratch variable serves every lookup; each value is used only when its TryGetValue
		// returned true.
		object o = string.Empty;
		Id = feature.Id;
		// The ?. lookup yields null when Properties is null, and == true sends that to the
		// fallback branch, so a feature without properties gets null ids and default values.
		ModelId = feature.Properties?.TryGetValue(PModelKey, out o) == true 
			? Convert.ToInt32(o) 
			: null;
		// RecordId comes from the "id" property, separate from the feature's own Id.
		RecordId = feature.Properties?.TryGetValue(IdKey, out o) == true 
			? Convert.ToInt32(o) 
			: null;
		Name = feature.Properties?.TryGetValue(PNameKey, out o) == true ? o?.ToString() : string.Empty;
		Color = feature.Properties?.TryGetValue(FillKey, out o) == true ? o.ToString() : DefaultColorHex;
		Section = feature.Properties?.TryGetValue(SectionKey, out o) == true ? o.ToString() : "";
		Group = feature.Properties?.TryGetValue(GroupKey, out o) == true ? o.ToString() : "";
		// True when "selected" is missing, or when it converts to true. When Properties itself is
		// null, the lookup yields null, which is treated the same as a missing key.
		IsEnabled = feature.Properties?.TryGetValue(EnabledKey, out o) != true || Convert.ToBoolean(o ?? "true");
		
		// Ref is set only when "ref" holds a JSON object: its first property's name goes through
		// ToNumeric and its value is read as int, so {"12": 345} gives IdsPair(ToNumeric("12"),
		// 345); otherwise Ref stays null.
		if (feature.Properties?.TryGetValue(RefKey, out o) == true
		    && o is JObject refObj)
			Ref = new IdsPair(
				refObj.Properties().First().Name.ToNumeric(),
				refObj.Properties().First().Value.Value<int>()
			);

		IsDraggable = CalculateIsDraggable(feature);
	}

	private static bool CalculateIsDraggable(Feature feature)
	{
		object o = null;
		var draggable = feature.Properties?.TryGetValue(MovableKey, out o) == true 
		                && Convert.ToBoolean(o ?? "false");

		// A Point with movable true is draggable; any geometry whose editable property is "free"
		// or "associated" is draggable whatever movable says, while a Polygon with only movable
		// true is not.
		var isPoint = GetGeometryType(feature) == "Point";
		
		return isPoint && draggable
		       || IsFreeOrAssociated(feature);
	}
	
	private static string GetGeometryType(Feature feature)
	{
		if (feature is null)
			return null;

		var geometry = feature.Geometry;
		if (geometry is null)
			return null;

		return geometry.Type.ToString();
	}

	private static bool IsFreeOrAssociated(Feature feature)
	{
		object o = null;
		var editable = feature.Properties?.TryGetValue(EditableKey, out o) == true
			? o?.ToString()
			: string.Empty;

		return editable == "free" || editable == "associated";
	}
}
