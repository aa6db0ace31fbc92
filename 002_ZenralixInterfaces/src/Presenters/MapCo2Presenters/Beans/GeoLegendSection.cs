using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

/// <summary>
/// Legend section built from a raw dictionary. Groups starts empty and is filled after
/// construction.
/// </summary>
public class GeoLegendSection: GeoLegendItem
{
	public GeoLegendSection(IDictionary<string, object> section): base(section)
	{
		Groups = new List<GeoLegendItem>();
	}

	public IList<GeoLegendItem> Groups { get; }
}
