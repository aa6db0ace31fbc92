using Zenralix.Interfaces.Components.Services.SchedulerComponents.Configurators.Beans;

namespace Zenralix.Interfaces.Components.Services.SchedulerComponents.Configurators;

/// <summary>
/// Starts, pauses and stops the scheduler.
/// </summary>
public interface ISchedulerConfigurator
{
    /// <summary>
    /// Current scheduler state.
    /// </summary>
    SchedulerStates State { get; }

    // Starts scheduler.
    void StartScheduler();
    // Starts scheduler with delay.
    void StartScheduler(int millisecondsDelay);
    // Stops scheduler and clears all the tasks.
    void StopScheduler();
    // Pauses scheduler.
    void PauseScheduler();
}
