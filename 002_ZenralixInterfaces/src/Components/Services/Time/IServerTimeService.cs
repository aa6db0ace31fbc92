using System;

namespace Zenralix.Interfaces.Components.Services.Time;

/// <summary>
/// Worker responsible for synchronization Portal Time.
/// </summary>
public interface IServerTimeService
{
    /// <summary>
    /// Signature matches an event handler for app foreground events.
    /// </summary>
    void OnAppForegroundEvent(object sender, EventArgs args);
    /// <summary>
    /// Sets the current portal time.
    /// </summary>
    void SetCurrentPortalTime(DateTime date);
    /// <summary>
    /// Calculates the current time.
    /// </summary>
    void CalculateCurrentTime();
}
