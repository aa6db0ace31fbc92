/*
 * Named, ordered group of grid view rows.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    public class GridViewSection
    {
        public string Name { get; set; }
        public IList<GridViewRow> Items { get; set; }
        public int Order { get; set; }
    }
}
