/*
 * Map polyline built from a GeoJSON feature and LineString, copying its positions and reading
 * stroke color, dash pattern, width and opacity from the feature properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

public class GeoPolyline: GeoObject
{
	public IList<Coordinates> Coordinates { get; set; }
	public int[] DashArray { get; set; }
	public int StrokeWidth { get; set; }
	public double StrokeOpacity { get; set; }

	public GeoPolyline(Feature feature, LineString polyline) : base(feature)
	{
		object o = string.Empty;
		Coordinates = polyline.Coordinates.Select(x => new Coordinates(x.Latitude, x.Longitude)).ToList();
		// Replaces the Color the base constructor took from "fill", so a line's Color is its
		// stroke color or the grey default.
		Color = feature.Properties?.TryGetValue(StrokeKey, out o) == true 
			? o.ToString()
			: DefaultColorHex;
		DashArray = feature.Properties?.TryGetValue(StrokeDashArrayKey, out o) == true 
			? o.ToString().ToNumericArray()
			: Array.Empty<int>();
		// Width defaults to 0 and opacity to 1.
		StrokeWidth = feature.Properties?.TryGetValue(StrokeWidthKey, out o) == true 
			? o.ToString().ToNumeric()
			: 0;
		StrokeOpacity = feature.Properties?.TryGetValue(StrokeOpacityKey, out o) == true 
			? o.ToString().ToDouble()
			: 1;
	}
}
