/*
 * Immutable named group of CustomActionPresenterItem values tied to a CoId and a ViewId. The
 * constructor sets all four values once and stores the Items list as given, without copying it.
 */
#nullable enable

using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Interfaces.Presenters.CalendarPresenters.Beans
{
    public class CustomActionPresenterItemsGroup
    {
        public CustomActionPresenterItemsGroup(string name, int coId, int viewId, IList<CustomActionPresenterItem> items)
        {
            Name = name;
            CoId = coId;
            ViewId = viewId;
            Items = items;
        }
        
        public string Name { get; }
        
        public int CoId { get; }
        
        public int ViewId { get; }
        
        public IList<CustomActionPresenterItem> Items { get; }
    }
}
