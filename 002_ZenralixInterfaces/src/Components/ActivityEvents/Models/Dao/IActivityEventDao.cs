/*
 * Storage for activity events: insert one, get one by id, list all or only the offline ones, and
 * clear the whole table.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.ActivityEvents.Models.Dao
{
    public interface IActivityEventDao
    {
        void Insert(ActivityEvent data);

        ActivityEvent Get(int id);

        IList<ActivityEvent> GetList();

        IList<ActivityEvent> GetActivityEventsOffline();

        void ClearTable();
    }
}
