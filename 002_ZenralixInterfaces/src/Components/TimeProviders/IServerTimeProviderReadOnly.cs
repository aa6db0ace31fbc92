using System;

namespace Zenralix.Interfaces.Components.TimeProviders;

/// <summary>
/// Provides values of Unix time of portal with callback if it updated.
/// </summary>
public interface IServerTimeProviderReadOnly
{
    /// <summary>
    /// Current time of the remote server.
    /// </summary>
    DateTime CurrentTime { get; }
}
