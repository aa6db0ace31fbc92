/*
 * Worker contract with one call, StartNextTask, that advances custom sync tasks.
 */
namespace Zenralix.Interfaces.Components.Workers.CustomSyncTasks
{
    public interface ICustomSyncTasksWorker
    {
        void StartNextTask();
    }
}
