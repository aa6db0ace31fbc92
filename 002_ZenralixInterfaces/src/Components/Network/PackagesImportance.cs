namespace Zenralix.Interfaces.Components.Network;

/// <summary>
/// Stored as a byte; NotUseful is 0 and is the default in PerformRequest.
/// </summary>
public enum PackagesImportance : byte
{
    NotUseful,
    Useful,

    /// <summary>
    /// Older spellings: Private requests are sent once (NotUseful), Shared requests join the
    /// offline resend queue (Useful).
    /// </summary>
    Private = NotUseful,
    Shared = Useful
}
