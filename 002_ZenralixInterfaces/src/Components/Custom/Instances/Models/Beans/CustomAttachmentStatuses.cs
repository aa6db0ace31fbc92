namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

/// <summary>
/// Values are powers of two apart from NotSynced, which is zero.
/// </summary>
public enum CustomAttachmentStatuses : byte
{
    /// <summary>
    /// Stored locally and not yet queued for upload.
    /// </summary>
    NotSynced = 0,
    /// <summary>
    /// Queued for upload.
    /// </summary>
    NeedSync = 1,
    /// <summary>
    /// Waiting to be copied on the server.
    /// </summary>
    NeedDuplicate = 2,
    /// <summary>
    /// Waiting to be linked on the server.
    /// </summary>
    NeedLink = 4,
    /// <summary>
    /// Confirmed by the server.
    /// </summary>
    Synced = 8,
    /// <summary>
    /// Waiting to be deleted on the server.
    /// </summary>
    NeedDelete = 16,
    /// <summary>
    /// The last server operation failed.
    /// </summary>
    Error =32
}
