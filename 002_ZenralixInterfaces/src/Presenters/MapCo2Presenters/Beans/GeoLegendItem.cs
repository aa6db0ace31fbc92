/*
 * Legend entry read either from a loose property dictionary or from a GeoJSON feature, resolving
 * name, colors, icon, hidden and selected flags from fixed keys with fallbacks. The dictionary
 * path falls back to "default" for id and name and to black or transparent colors; the feature
 * path falls back to empty strings and an icon chosen by geometry type. Only Selected can change
 * after construction.
 */
using System;
using System.Collections.Generic;
using GeoJson.Net;

namespace Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

public class GeoLegendItem
{
	private const string IdKey = "id";
	private const string NameKey = "name";
	private const string PNameKey = "p-name";
	private const string ColorKey = "color";
	private const string IconColorKey = "icon-color";
	private const string MarkerColorKey = "marker-color";
	private const string StrokeKey = "stroke";
	private const string TextColorKey = "p-text-color";
	private const string BgColorKey = "bg-color";
	private const string IconKey = "icon";
	private const string MarkerSymbolKey = "marker-symbol";
	private const string PLegendKey = "p-legend";
	private const string SelectedKey = "selected";
	private const string DefaultKey = "default";
	private const string BlackColorKey = "#000000";
	private const string TransparentColorKey = "transparent";

	/// <summary>
	/// Protected, so only derived legend types build from a dictionary. A key present with a null
	/// value yields null, not the fallback.
	/// </summary>
	protected GeoLegendItem(IDictionary<string, object> item)
	{
		Id = item.TryGetValue(IdKey, out var id) ? id?.ToString() : DefaultKey;
		Name = item.TryGetValue(NameKey, out var name) ? name?.ToString() : DefaultKey;
		Color = item.TryGetValue(ColorKey, out var color) ? color?.ToString() : BlackColorKey;
		// marker-color wins, then stroke, then black.
		MarkerColor =  
			item.TryGetValue(MarkerColorKey, out var markerColor) 
				? markerColor?.ToString()
				: item.TryGetValue(StrokeKey, out var stroke) ? stroke?.ToString() : BlackColorKey;
		
		// Falls back to Color, so Color must be assigned first; a missing color key leaves both
		// black.
		TextColor = item.TryGetValue(TextColorKey, out var textColor)
			? textColor?.ToString()
			: Color;

		IconColor =
			item.TryGetValue(IconColorKey, out var iconColor)
				? iconColor?.ToString()
				: BlackColorKey;
		BgColor = item.TryGetValue(BgColorKey, out var bgColor) ? bgColor?.ToString() : TransparentColorKey;
		Icon = item.TryGetValue(IconKey, out var icon)
			? icon?.ToString() 
			: item.TryGetValue(MarkerSymbolKey, out var symbol) ? symbol?.ToString() : string.Empty;
		// Hidden only when p-legend exists and converts to a number below 1: 0 or 0.5 hide the
		// entry, while a null value counts as 1 and keeps it shown.
		Hidden = item.TryGetValue(PLegendKey, out var legend) && Convert.ToDouble(legend ?? 1) < 1;
		// Selected is true when the key is missing or its value is null; otherwise
		// Convert.ToBoolean decides, so false or "false" deselects.
		Selected = !item.TryGetValue(SelectedKey, out var selected) || Convert.ToBoolean(selected ?? true);
	}
	
	/// <summary>
	/// Reads feature.Properties and feature.Geometry without null checks, so both must be present.
	/// </summary>
	public GeoLegendItem(GeoJson.Net.Feature.Feature feature )
	{
		Id = feature.Id?.ToString() ?? string.Empty;
		// Name falls back to the feature Id as text, which is empty when the Id is null.
		Name = feature.Properties.TryGetValue(PNameKey, out var name) ? name?.ToString() : $"{feature.Id}";
		Color = feature.Properties.TryGetValue(ColorKey, out var color)
			? color?.ToString()
			: string.Empty;
		MarkerColor = feature.Properties.TryGetValue(MarkerColorKey, out var markerColor) 
			? markerColor?.ToString()
			: feature.Properties.TryGetValue(StrokeKey, out var stroke) 
				?  stroke?.ToString() 
				: string.Empty;
		TextColor = feature.Properties.TryGetValue(TextColorKey, out var textColor)
			? textColor?.ToString()
			: string.Empty;
		IconColor = feature.Properties.TryGetValue(IconColorKey, out var iconColor)
			? iconColor?.ToString()
			: string.Empty;
		BgColor = TransparentColorKey;
		// Only marker-symbol is read here; without it the icon comes from GetDefaultIcon for the
		// geometry type.
		Icon = feature.Properties.TryGetValue(MarkerSymbolKey, out var icon) 
			? icon?.ToString() 
			: GetDefaultIcon(feature.Geometry.Type);
		Hidden = feature.Properties.TryGetValue(PLegendKey, out var legend) && Convert.ToDouble(legend ?? 1) < 1;
		Selected = !feature.Properties.TryGetValue(SelectedKey, out var selected) || Convert.ToBoolean(selected ?? true);
	}

	public string Id { get; }
	public string Name { get; }
	public string Color { get; }
	public string IconColor { get; }
	public string MarkerColor { get; }
	public string TextColor { get; }
	public string BgColor { get; }
	public string Icon { get; }
	public bool Hidden { get; }
	public bool Selected { get; set; }
	
	private static string GetDefaultIcon(GeoJSONObjectType type)
	{
		return type switch
		{
			GeoJSONObjectType.Point => "circle",
			GeoJSONObjectType.LineString => "share alternate",
			GeoJSONObjectType.Polygon => "gem outline",
			_ => string.Empty
		};
	}
}
