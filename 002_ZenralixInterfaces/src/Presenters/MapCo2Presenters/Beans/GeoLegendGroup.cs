/*
 * Legend entry built from a dictionary that also reads the "section" name, empty when absent, and
 * starts with an empty Items list for callers to fill.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

public class GeoLegendGroup: GeoLegendItem
{
	private const string SectionKey = "section";

	public GeoLegendGroup(IDictionary<string, object> group): base(group)
	{
		Section = group.TryGetValue(SectionKey, out var s) ? s?.ToString() : string.Empty;
		Items = new List<GeoLegendItem>();
	}

	public string Section { get; }
	public IList<GeoLegendItem> Items { get; }
}
