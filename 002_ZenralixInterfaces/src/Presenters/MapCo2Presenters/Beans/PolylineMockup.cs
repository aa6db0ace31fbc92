/*
 * Polyline whose constructor, after the base one, overrides the feature's stroke color and width
 * with fixed grey #909090 and width 4.
 */
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;

namespace Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

public class PolylineMockup: GeoPolyline
{
	public PolylineMockup(Feature feature, LineString polyline) : base(feature, polyline)
	{
		Color = "#909090";
		StrokeWidth = 4;
	}
}
