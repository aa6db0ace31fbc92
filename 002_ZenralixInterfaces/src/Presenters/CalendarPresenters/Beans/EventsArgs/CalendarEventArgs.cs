/*
 * Event payload carrying a list of CalendarEvent values, stored as passed.
 */
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.CalendarPresenters.Beans.EventsArgs
{
    public class CalendarEventArgs : EventArgs
    {
        public IList<CalendarEvent> Value { get; }

        public CalendarEventArgs(IList<CalendarEvent> value)
        {
            Value = value;
        }
    }
}
