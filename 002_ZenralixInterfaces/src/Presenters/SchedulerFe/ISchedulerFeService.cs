/*
 * Declares an event list service. Reload, sync and remove report back through settable delegates
 * for the refresh spinner, table redraw, sync errors and a post-removal message.
 */
using System;
using Zenralix.Interfaces.Components.Events.Models;

namespace Zenralix.Interfaces.Presenters.SchedulerFe
{
    public interface ISchedulerFeService
    {
        Action StartRefresh { get; set; }
        Action StopRefresh { get; set; }
        Action FillEventViewData { get; set; }
        Action SyncEventErrorAction { get; set; }
        Action<string> AfterRemoveEventAction { get; set; }

        void ReloadEvents();
        void SyncEvents();

        /// <summary>
        /// Lets callers check an event before calling RemoveEvent.
        /// </summary>
        bool CanRemoveEvent(Event removeEvent);
        void RemoveEvent(Event removeEvent);
    }
}
