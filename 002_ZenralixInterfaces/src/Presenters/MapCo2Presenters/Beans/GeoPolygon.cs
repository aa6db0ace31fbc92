/*
 * Map polygon built from a GeoJSON feature and Polygon geometry, adding fill opacity and stroke
 * styling from feature properties; the fill color itself comes from the base class "fill" key.
 */
using System;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

public class GeoPolygon : GeoObject
{
	private const string FillOpacityKey = "fill-opacity";
	
	public IList<Coordinates> Coordinates { get; set; }
	public double FillOpacity { get; set; }
	public int[] DashArray { get; set; }
	public string StrokeColor { get; set; }
	public int StrokeWidth { get; set; }
	public double StrokeOpacity { get; set; }
	
	public GeoPolygon(Feature feature, Polygon polygon) : base(feature)
	{
		object o = string.Empty;
		Coordinates = CreatePolygonCoordinates(polygon.Coordinates);
		// Opacities default to 1 and stroke width to 0 when their keys are missing.
		FillOpacity = feature.Properties?.TryGetValue(FillOpacityKey, out o) == true 
			? o.ToString().ToDouble()
			: 1;
		StrokeColor = feature.Properties?.TryGetValue(StrokeKey, out o) == true 
			? o.ToString()
			: DefaultColorHex;
		StrokeOpacity = feature.Properties?.TryGetValue(StrokeOpacityKey, out o) == true 
			? o.ToString().ToDouble()
			: 1;
		StrokeWidth = feature.Properties?.TryGetValue(StrokeWidthKey, out o) == true 
			? o.ToString().ToNumeric()
			: 0;
		DashArray = feature.Properties?.TryGetValue(StrokeDashArrayKey, out o) == true 
			? o.ToString().ToNumericArray()
			: Array.Empty<int>();
	}

	/// <summary>
	/// Flattens every ring into one list in stored order, exterior ring first, with no marker
	/// between rings: a 5-position outer ring and a 4-position hole give 9 coordinates.
	/// </summary>
	private static IList<Coordinates> CreatePolygonCoordinates(
		IReadOnlyCollection<LineString> coordinates)
	{
		var lineStringsCoords = new List<Coordinates>();
		
		foreach (var lineString in coordinates)
			lineStringsCoords.AddRange(lineString.Coordinates.Select(x => new Coordinates(x.Latitude, x.Longitude)).ToList());
		
		return lineStringsCoords;
	}
}
