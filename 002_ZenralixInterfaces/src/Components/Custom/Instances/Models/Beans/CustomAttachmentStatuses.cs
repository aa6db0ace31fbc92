namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

/// <summary>
/// Values are powers of two apart from NotSynced, which is zero. States that only other versions
/// of the product have take 64 and up in sequence; the enum is not a flags enum and no code
/// combines its values.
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
    Error =32,

    /// <summary>
    /// No status given yet (constructor default).
    /// </summary>
    Undefined = 64,
    /// <summary>
    /// Broken attachment; it is left out of the attachment list.
    /// </summary>
    Archived = 65,
    /// <summary>
    /// Changed locally; the file is uploaded again.
    /// </summary>
    Updated = 66,
    /// <summary>
    /// Upload state, queried as pending sync apart from Added.
    /// </summary>
    AddDownloaded = 67,
    /// <summary>
    /// Delete state, queried as pending sync apart from Delete.
    /// </summary>
    DeleteDownloaded = 68,
    /// <summary>
    /// Downloading the file failed; queried as pending sync apart from ErrorUploading.
    /// </summary>
    ErrorDownloading = 69,
    /// <summary>
    /// Upload in progress; resent when an upload was cut off.
    /// </summary>
    Uploading = 70,
    /// <summary>
    /// The file was not copied; resent like New.
    /// </summary>
    NotCopied = 71,
    /// <summary>
    /// Attachment whose record counts as inserted.
    /// </summary>
    Inserted = 72,

    // Other spellings of the states above used by callers from other versions.

    /// <summary>
    /// Stored locally and not sent yet.
    /// </summary>
    New = NotSynced,
    None = NotSynced,
    Asynced = NotSynced,

    /// <summary>
    /// Created locally and waiting for upload.
    /// </summary>
    Created = NeedSync,
    Added = NeedSync,
    CreatedOffline = NeedSync,
    CreateSync = NeedSync,
    WAITING_FOR_SYNCHRONIZATION = NeedSync,

    Duplicated = NeedDuplicate,
    DuplicatedAndNeedToSaveOnServer = NeedDuplicate,
    /// <summary>
    /// Offline placeholder for a duplicate request that failed; sent again as a duplicate.
    /// </summary>
    CreatedOfflineAndNeedToSaveOnServer = NeedDuplicate,

    Linked = NeedLink,
    LinkedOfflineAndNeedToSaveOnServer = NeedLink,

    Success = Synced,
    ExistOnServer = Synced,

    Deleted = NeedDelete,
    Delete = NeedDelete,
    Deleting = NeedDelete,
    ToDelete = NeedDelete,
    WAITING_FOR_DELETION = NeedDelete,

    ErrorResponse = Error,
    ErrorUploading = Error,

    Update = Updated
}
