using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Events.Models.Dao
{
    /// <summary>
    /// Storage of events; the bucket flag tells backlog events from today's.
    /// </summary>
    public interface IEventDao
    {
        void Insert(Event data, bool isBucket = false);

        IList<Event> GetSendOfflineEvents();

        Event Get(int id);

        int GetMinNegativeIdOrDefault();

        void Remove(int id);

        IList<Event> GetEventsBucket();

        IList<Event> GetEventsToday();

        void ClearEventsBucket();

        void ClearEvents();

        void ClearTable();
    }
}
