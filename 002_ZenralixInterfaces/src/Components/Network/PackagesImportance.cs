namespace Zenralix.Interfaces.Components.Network;

/// <summary>
/// Stored as a byte; NotUseful is 0 and is the default in PerformRequest.
/// </summary>
public enum PackagesImportance : byte
{
    NotUseful,
    Useful
}
