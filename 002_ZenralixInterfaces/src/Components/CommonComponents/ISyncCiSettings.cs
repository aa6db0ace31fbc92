/*
 * Sync bookkeeping: long times of the last Ci sync and the last background sync, plus the id, the
 * hashes string and the start date of a not-completed custom task.
 */
namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface ISyncCiSettings
    {
        long TimeOfLastCiSync
        {
            get;
            set;
        }

        long TimeOfLastCiBgSync
        {
            get;
            set;
        }

        int NotCompletedCustomTaskId
        {
            get;
            set;
        }

        string NotCompletedCustomTaskHashes
        {
            get;
            set;
        }

        long NotCompletedCustomTaskStartDate
        {
            get;
            set;
        }
    }
}
