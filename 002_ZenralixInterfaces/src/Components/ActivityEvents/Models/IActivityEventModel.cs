/*
 * Model over activity events: it holds a hash, returns all events, the offline ones or one by
 * activity id, and replaces the stored list.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.ActivityEvents.Models
{
    public interface IActivityEventModel
    {
        public string Hash { get; set; }

        IList<ActivityEvent> GetActivityEvents();

        IList<ActivityEvent> GetActivityEventsOffline();

        void SetActivityEvents(IList<ActivityEvent> activityEvents);

        ActivityEvent GetActivityEventBy(int activityId);
    }
}
