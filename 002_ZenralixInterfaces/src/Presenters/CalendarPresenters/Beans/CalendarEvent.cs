/*
 * Mutable calendar entry with an id, an object id, a title, colors, a border width and start and
 * end dates. Nothing checks that EndDate comes after StartDate.
 */
#nullable enable

using System;

namespace Zenralix.Interfaces.Presenters.CalendarPresenters.Beans
{
    public class CalendarEvent
    {
        public int Id { get; set; }
        public int CoId { get; set; }
        public string? Title { get; set; }
        public string? BgColor { get; set; }
        public int BorderWidth { get; set; }
        public string? BorderColor { get; set; }
        public string? SideColor { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
