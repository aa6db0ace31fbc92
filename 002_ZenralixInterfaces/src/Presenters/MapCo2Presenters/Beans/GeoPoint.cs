/*
 * Map point built from a GeoJSON feature and its Point geometry: after the base constructor, it
 * reads marker and label styling from the feature properties, each with a fallback when the key is
 * absent. MarkerSize and TextHaloWidth fall back to -1, and TextSize and TextRotate to 0.
 */
using System;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

public class GeoPoint : GeoObject
{
	private const string MarkerColorKey = "marker-color";
	private const string MarkerSymbolKey = "marker-symbol";
	private const string MarkerSizeKey = "marker-size";
	private const string FlashingKey = "flashing";
	private const string PTextKey = "p-text";
	private const string PTextSizeKey = "p-text-size";
	private const string PTextColorKey = "p-text-color";
	private const string PTextAnchorKey = "p-text-anchor";
	private const string PTextOffsetKey = "p-text-offset";
	private const string PTextRotateKey = "p-text-rotate";
	private const string PTextHaloColorKey = "p-text-halo-color";
	private const string PTextHaloWidthKey = "p-text-halo-width";
	private const string PSizeUnitsKey = "p-size-units";
	private const string PMarkerSizeKey = "p-marker-size";
	
	public Coordinates Coordinates { get; set; }
	public bool Flashing { get; set; }
	public string SizeUnits { get; set; }
	public string MarkerColor { get; set; }
	public string MarkerSymbol { get; set; }
	public double MarkerSize { get; set; }
	public string Size { get; set; }
	public string Text { get; set; }
	public double TextSize { get; set; }
	public string TextColor { get; set; }
	public string TextAnchor { get; set; }
	public int[] TextOffset { get; set; }
	public int TextRotate { get; set; }
	public string TextHaloColor { get; set; }
	public double TextHaloWidth { get; set; }
	
	public GeoPoint(Feature feature, Point point) : base(feature)
	{
		object o = string.Empty;
		// Latitude and longitude are copied out of the GeoJSON position into a Coordinates
		// instance.
		Coordinates = new Coordinates(point.Coordinates.Latitude, point.Coordinates.Longitude);
		MarkerColor = feature.Properties?.TryGetValue(MarkerColorKey, out o) == true 
			? o.ToString() 
			: DefaultColorHex;
		// An empty marker-symbol string is treated like a missing one and becomes "circle".
		MarkerSymbol = feature.Properties?.TryGetValue(MarkerSymbolKey, out o) == true 
			? string.IsNullOrEmpty(o.ToString()) ? "circle" : o.ToString() 
			: "circle";
		// A p-marker-size value that passes IsDigitsOnly is converted as a number, so "25" gives
		// 25; other text goes through GetNamedSize, so "large" gives 40; a missing key gives -1.
		MarkerSize = feature.Properties?.TryGetValue(PMarkerSizeKey, out o) == true 
			? o.ToString().IsDigitsOnly() ? Convert.ToDouble(o) : GetNamedSize($"{o}")
			: -1;
		// Size keeps the separate marker-size key as text, defaulting to "medium"; it does not
		// feed MarkerSize.
		Size = feature.Properties?.TryGetValue(MarkerSizeKey, out o) == true 
			? o.ToString()
			: "medium";
		SizeUnits = feature.Properties?.TryGetValue(PSizeUnitsKey, out o) == true 
			? o.ToString() 
			: "meters";
		// True only when the key exists and Convert.ToBoolean of its value is true; a null value
		// converts to false.
		Flashing = feature.Properties?.TryGetValue(FlashingKey, out o) == true && Convert.ToBoolean(o);
		Text = feature.Properties?.TryGetValue(PTextKey, out o) == true 
			? o.ToString() 
			: string.Empty;
		TextSize = feature.Properties?.TryGetValue(PTextSizeKey, out o) == true 
			? Convert.ToDouble(o)
			: 0;
		TextColor = feature.Properties?.TryGetValue(PTextColorKey, out o) == true 
			? o.ToString() 
			: DefaultColorHex;
		TextAnchor = feature.Properties?.TryGetValue(PTextAnchorKey, out o) == true 
			? o.ToString()
			: "center";
		TextOffset = feature.Properties?.TryGetValue(PTextOffsetKey, out o) == true 
			? o.ToString().ToNumericArray()
			: Array.Empty<int>();
		TextRotate = feature.Properties?.TryGetValue(PTextRotateKey, out o) == true 
			? o.ToString().ToNumeric()
			: 0;
		TextHaloColor = feature.Properties?.TryGetValue(PTextHaloColorKey, out o) == true 
			? o.ToString() 
			: string.Empty;
		TextHaloWidth = feature.Properties?.TryGetValue(PTextHaloWidthKey, out o) == true 
			? Convert.ToDouble(o) 
			: -1;
	}
	
	/// <summary>
	/// Maps small, medium and large to 20, 30 and 40; any other name gives the medium size 30.
	/// </summary>
	private double GetNamedSize(string sizeStr)
	{
		return sizeStr switch
		{
			"small" => 20,
			"medium" => 30,
			"large" => 40,
			_ => 30
		};
	}
}
