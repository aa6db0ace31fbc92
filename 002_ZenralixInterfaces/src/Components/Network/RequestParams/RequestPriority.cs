namespace Zenralix.Interfaces.Components.Network.RequestParams;

/// <summary>
/// Stored as a byte; High is 0 and Background is 100, leaving room for other levels in between.
/// </summary>
public enum RequestPriority : byte {
    High,
    /// <summary>
    /// Between High and Background; only another version of the product has it.
    /// </summary>
    Normal = 50,
    Background = 100
}
