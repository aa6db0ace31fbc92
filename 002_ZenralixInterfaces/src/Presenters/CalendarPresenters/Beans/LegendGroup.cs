/*
 * Immutable titled legend group holding the LegendGroupItem list given to the constructor.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.CalendarPresenters.Beans
{
    public class LegendGroup
    {
        public LegendGroup(string title, IList<LegendGroupItem> items)
        {
            Title = title;
            Items = items;
        }
        
        public string Title { get; }
        
        public IList<LegendGroupItem> Items { get; }
    }
}
