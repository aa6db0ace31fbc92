/*
 * Mutable legend entry whose new instances start with Id -1, grey #666666 color, empty Name and
 * DashedArray, zero Count and unchecked.
 */
using Zenralix.Interfaces.Components.Globals;

namespace Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;

public class GeoLegendItem
{
	public int Id { get; set; } = -1;
	public string Name { get; set; } = string.Empty;
	public string Color { get; set; } = "#666666";
	public int Count { get; set; }
	public bool Checked { get; set; }
	public int[] DashedArray { get; set; } = [];
	public PointIcon Icon { get; set; }
}
