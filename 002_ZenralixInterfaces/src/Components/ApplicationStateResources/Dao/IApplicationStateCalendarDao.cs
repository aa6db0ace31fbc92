/*
 * Remembers the last calendar-view day count per (coId, viewId) pair, with update, read and a
 * full-table clear.
 */
namespace Zenralix.Interfaces.Components.ApplicationStateResources.Dao
{
    public interface IApplicationStateCalendarDao
    {
        void ClearLastCalendarViewDaysTable();

        int GetLastCalendarViewDays(int coId, int viewId);

        void UpdateLastCalendarViewDays(int coId, int viewId, int days);
    }
}
