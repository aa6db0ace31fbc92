namespace Zenralix.Interfaces.Components.Services.SchedulerComponents.Scheduler
{
    /// <summary>
    /// Define delegate that represents action for the scheduler.
    /// </summary>
    public delegate void SchedulerActionDelegate();

    /// <summary>
    /// Defines a service that pauses and resumes all scheduler tasks.
    /// </summary>
    public interface IScheduler
    {
        /// <summary>
        /// Adds new on time action.
        /// </summary>
        /// <param name="action"> action to add </param>
        /// <param name="time">Time in milliseconds to execute action.</param>
        /// <param name="periodical">Indicates whether action will be periodical.</param>
        /// <param name="paused">Indicates whether action will be started right away or not.</param>
        void AddAction(SchedulerActionDelegate action, int time = 0, bool periodical = true, bool paused = false);

        /// <summary>
        /// Stops all items in scheduler (removes all tasks).
        /// </summary>
        void ClearAll();

        /// <summary>
        /// Pauses all tasks in scheduler.
        /// </summary>
        void PauseAll();

        /// <summary>
        /// Resumes all tasks in scheduler. Starts periodic tasks as well.
        /// </summary>
        void ResumeAll();
    }
}
