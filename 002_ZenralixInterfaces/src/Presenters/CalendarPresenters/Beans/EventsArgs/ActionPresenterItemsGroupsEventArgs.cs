/*
 * Event payload wrapping a list of CustomActionPresenterItemsGroup. The list is stored as passed
 * and exposed read-only.
 */
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.CalendarPresenters.Beans.EventsArgs
{
    public class ActionPresenterItemsGroupsEventArgs : EventArgs
    {
        public IList<CustomActionPresenterItemsGroup> Value { get; }

        public ActionPresenterItemsGroupsEventArgs(IList<CustomActionPresenterItemsGroup> value)
        {
            Value = value;
        }
    }
}
