using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Events.Models
{
    /// <summary>
    /// Cache of today's events and of the bucket, kept in step with the database.
    /// </summary>
    public interface IEventModel
    {
        IList<Event> GetSendOfflineEvents();

        IList<Event> GetEventsBucketBy(DateTime? date, int? siteId);

        IList<Event> GetEventsToday();

        void SetEvents(IList<Event> events);

        void AddEvent(Event entry);

        void SetEventsToBucket(IList<Event> events);

        void SaveEvent(int id);

        void SetLocationAttribute(int eventId, object completeEventFillPoint, object wrongLocation);

        void RemoveEventBy(int eventId);

        /// <summary>
        /// Offline events get negative ids until the server gives them real ones.
        /// </summary>
        int GetNextOfflineId();

        void MergeEvent(int idOfflineEvent, Event onlineEvent);
    }
}
