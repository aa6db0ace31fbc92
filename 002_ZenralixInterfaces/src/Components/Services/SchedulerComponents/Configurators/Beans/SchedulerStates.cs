namespace Zenralix.Interfaces.Components.Services.SchedulerComponents.Configurators.Beans;

/// <summary>
/// Defines possible scheduler states.
/// </summary>
public enum SchedulerStates : byte {
    /// <summary>
    /// Stored as a byte; Stopped is 0.
    /// </summary>
    Stopped,
    Started,
    Paused,

    // Older spelling.
    Running = Started
}
