/*
 * Offers the same last-active-view and calendar-day operations as the two DAOs, keyed by coId and
 * (coId, viewId), but without their clear methods.
 */
namespace Zenralix.Interfaces.Components.ApplicationStateResources
{
    public interface IApplicationStateResource
    {
        void UpdateLastActiveView(int coId, int viewId);

        int GetLastActiveView(int coId);

        int GetLastCalendarViewDays(int coId, int viewId);

        void UpdateLastCalendarViewDays(int coId, int viewId, int days);
    }
}
