namespace Zenralix.Interfaces.Components.Services.CustomInstanceMapViewSynchronisation;

/// <summary>
/// Service that synchronizes instances for the current map.
/// </summary>
public interface ICustomInstanceMapViewSynchronisationService
{
    /// <summary>
    /// Sync instances if there is no sync within the current minute.
    /// </summary>
    void SyncIfNeed();

    /// <summary>
    /// Sync instances.
    /// </summary>
    void Sync();
}
