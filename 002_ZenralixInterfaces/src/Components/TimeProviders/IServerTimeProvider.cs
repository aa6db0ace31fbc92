namespace Zenralix.Interfaces.Components.TimeProviders;

/// <summary>
/// Provides values of Unix time of portal with callback if it updated.
/// </summary>
public interface IServerTimeProvider : IServerTimeProviderReadOnly
{
    /// <summary>
    /// Set difference between portal time and local device time.
    /// </summary>
    /// <param name="difference">Difference between portal time(server time) and local device time(boot time) at the moment portal time was acquired in seconds.</param>
    void SetCurrentTimeDifference(long difference);
}
