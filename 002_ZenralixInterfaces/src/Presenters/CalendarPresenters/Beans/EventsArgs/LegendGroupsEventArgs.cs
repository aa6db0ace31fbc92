/*
 * Event payload carrying a list of LegendGroup values, stored as passed.
 */
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.CalendarPresenters.Beans.EventsArgs
{
    public class LegendGroupsEventArgs : EventArgs
    {
        public IList<LegendGroup> Value { get; }

        public LegendGroupsEventArgs(IList<LegendGroup> value)
        {
            Value = value;
        }
    }
}
