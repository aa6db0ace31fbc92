/*
 * Legend entries: one PanelItem for each root, holding a PanelSubItem for each of its mids.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.ConnectorGraph.Beans;

public class PanelItem: PanelSubItem
{
    public IList<PanelSubItem>? SubLegend { get; set; }
}

public class PanelSubItem
{
    public string Name { get; set; }
    public bool Collapsed { get; set; }
    public GraphItem Item { get; set; }
}
