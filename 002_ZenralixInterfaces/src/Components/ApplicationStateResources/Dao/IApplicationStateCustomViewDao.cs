/*
 * Remembers the last active view id per coId, with update, read and a full-table clear.
 */
namespace Zenralix.Interfaces.Components.ApplicationStateResources.Dao
{
    public interface IApplicationStateCustomViewDao
    {
        void UpdateLastActiveView(int coId, int viewId);

        int GetLastActiveView(int coId);

        void ClearLastActiveViewTable();
    }
}
