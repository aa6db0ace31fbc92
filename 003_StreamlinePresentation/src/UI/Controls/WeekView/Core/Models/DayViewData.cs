/*
 * Holds one day column's state: its date, the events clipped to that day, and their computed
 * positions. Both lists are created empty and are refilled in place by the controller.
 */
using System;
using System.Collections.Generic;

namespace Streamline.Presentation.UI.Controls.WeekView.Core.Models;

public class DayViewData
{
    public DateTime Date { get; }
    /// <summary>
    /// Recomputed on each read against the local clock's current date.
    /// </summary>
    public bool IsToday => Date.Date == DateTime.Today;
    public List<WeekViewEvent> Events { get; }
    public List<EventLayoutInfo> LayoutedEvents { get; }

    public DayViewData(DateTime date)
    {
        Date = date;
        Events = new List<WeekViewEvent>();
        LayoutedEvents = new List<EventLayoutInfo>();
    }
}

public class EventLayoutInfo
{
    public WeekViewEvent Event { get; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }

    public EventLayoutInfo(WeekViewEvent @event)
    {
        Event = @event;
    }
}
