namespace Zenralix.Interfaces.Components.Network.Connection;

/// <summary>
/// Defines possible net connection types.
/// </summary>
public enum NetConnectionType : byte {
    /// <summary>
    /// Represents simple data exchange with http requests
    /// </summary>
    NormalTransmission,

    /// <summary>
    /// Represents high capacity data exchange between client and server
    /// </summary>
    BinaryTransmission,

    /// <summary>
    /// Older spellings used by NetManager: REGULAR for JSON requests, BINARY for octet-stream
    /// uploads.
    /// </summary>
    REGULAR = NormalTransmission,
    BINARY = BinaryTransmission
}
