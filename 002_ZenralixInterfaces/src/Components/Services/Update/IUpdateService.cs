using System;

namespace Zenralix.Interfaces.Components.Services.Update;

/// <summary>
/// Defines a service that checks new app version and does many related operations.
/// For more details check UpdateService.
/// </summary>
public interface IUpdateService
{
    /// <summary>
    /// Raised when IsNewReleaseAvailable changes.
    /// </summary>
    event EventHandler? NewReleaseAvailableStateChangedEvent;

    /// <summary>
    /// Value = true mean that we've got a new release from a server.
    /// </summary>
    bool IsNewReleaseAvailable { get; }

    /// <summary>
    /// UI hooks set by the host app.
    /// </summary>
    Action<string>? ShowSpinner { get; set; }

    Action? HideSpinner { get; set; }
        
    /// <summary>
    /// Asks the user to confirm and passes the answer to the callback.
    /// </summary>
    Action<string, Action<bool>>? ConfirmInstallUpdate { get; set; }

    /// <summary>
    /// Opens a URL.
    /// </summary>
    Action<string>? RunUrl { get; set; }

    /// <summary>
    /// forcibly makes a check run even when it would otherwise be skipped.
    /// </summary>
    void CheckUpdates(bool forcibly = false);
}
