namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
    /// <summary>
    /// Lifecycle of a record on the device. The byte values are persisted with each record, so new
    /// states go at the end and existing numbers stay fixed.
    /// </summary>
    public enum CustomInstanceStatuses : byte
    {
        [System.ComponentModel.Description("Not Defined")]
        NotDefined = 0,

        [System.ComponentModel.Description("Need Sync")]
        NeedSync = 1,
        
        [System.ComponentModel.Description("Synchronized")]
        Synchronized = 2,
        
        [System.ComponentModel.Description("Updating")]
        Updating = 3,
        
        [System.ComponentModel.Description("Editing")]
        Editing = 4,
        
        [System.ComponentModel.Description("Creating")]
        Creating = 5,
        
        [System.ComponentModel.Description("Deleting")]
        Deleting = 6,
        
        /// <summary>
        /// Error is a state of its own, so a record that failed to sync can be found separately
        /// from records that still need sync.
        /// </summary>
        [System.ComponentModel.Description("Error")]
        Error = 7,
        
        [System.ComponentModel.Description("Deleted")]
        Deleted = 8,

        // States that only other versions of the product have. They follow the rule above:
        // appended with the next free numbers.

        /// <summary>
        /// Taken out of the user's views like a deleted record, without being deleted.
        /// </summary>
        [System.ComponentModel.Description("Excluded")]
        Excluded = 9,

        [System.ComponentModel.Description("Close")]
        Close = 10,

        [System.ComponentModel.Description("Rejected by User")]
        RejectedbyUser = 11,

        /// <summary>
        /// Waiting to be closed on the server; such records are not shown in lists.
        /// </summary>
        [System.ComponentModel.Description("Waiting Close")]
        WaitingClose = 12,

        /// <summary>
        /// Being sent to the server right now.
        /// </summary>
        [System.ComponentModel.Description("Sending")]
        Sending = 13,

        // Map point states.
        [System.ComponentModel.Description("Actual Actual")]
        ActualActual = 14,

        [System.ComponentModel.Description("New Conflicted")]
        NewConflicted = 15,

        [System.ComponentModel.Description("Actual Outdated")]
        ActualOutdated = 16,

        [System.ComponentModel.Description("Actual Actual Outdated")]
        ActualActualOutdated = 17,

        /// <summary>
        /// Local copy kept until the server copy of a submitted record replaces it.
        /// </summary>
        [System.ComponentModel.Description("Temporary")]
        Temporary = 18,

        /// <summary>
        /// A record just created locally and not saved by the user yet.
        /// </summary>
        [System.ComponentModel.Description("Draft")]
        Draft = 19,

        [System.ComponentModel.Description("Idempotence")]
        Idempotence = 20,

        [System.ComponentModel.Description("Auto Fill")]
        AutoFill = 21,

        [System.ComponentModel.Description("Offline Refused")]
        OfflineRefused = 22,

        /// <summary>
        /// Record built in memory from plain field values that passed validation.
        /// </summary>
        [System.ComponentModel.Description("Valid")]
        Valid = 23,

        /// <summary>
        /// Saved locally although validation failed; unlike Error, no server operation failed.
        /// </summary>
        [System.ComponentModel.Description("Not Valid")]
        NotValid = 24,

        [System.ComponentModel.Description("Processing")]
        Processing = 25,

        /// <summary>
        /// Set by a script query update on a record that has a server id; kept apart from
        /// CREATED_LOCALLY (Creating), which marks records without one.
        /// </summary>
        [System.ComponentModel.Description("CREATED")]
        CREATED = 26,

        /// <summary>
        /// Set by a script's local save on a record already inserted on the server.
        /// </summary>
        [System.ComponentModel.Description("Stagger")]
        Stagger = 27,

        // Other spellings of the states above used by callers from other versions. Each alias
        // repeats its target's description, because GetDescription looks the attribute up by the
        // name that ToString returns, which may be the alias.

        [System.ComponentModel.Description("Need Sync")] NotSynced = NeedSync,
        [System.ComponentModel.Description("Need Sync")] Waiting = NeedSync,

        [System.ComponentModel.Description("Synchronized")] Synced = Synchronized,
        [System.ComponentModel.Description("Synchronized")] Sync = Synchronized,
        [System.ComponentModel.Description("Synchronized")] Actual = Synchronized,
        /// <summary>
        /// The server's copy of a record it has just saved.
        /// </summary>
        [System.ComponentModel.Description("Synchronized")] Submitted = Synchronized,

        [System.ComponentModel.Description("Editing")] Updated = Editing,
        [System.ComponentModel.Description("Editing")] Modified = Editing,

        [System.ComponentModel.Description("Editing")] Edit = Editing,

        /// <summary>
        /// New local records still to be created on the server.
        /// </summary>
        [System.ComponentModel.Description("Creating")] New = Creating,
        [System.ComponentModel.Description("Creating")] Inserted = Creating,
        [System.ComponentModel.Description("Creating")] InsertedByClient = Creating,
        [System.ComponentModel.Description("Creating")] Created = Creating,
        [System.ComponentModel.Description("Creating")] CREATED_LOCALLY = Creating,

        [System.ComponentModel.Description("Deleting")] WaitingDelete = Deleting,
        [System.ComponentModel.Description("Deleting")] NetOpDelete = Deleting,

        [System.ComponentModel.Description("Error")] RejectedbySystem = Error,
        [System.ComponentModel.Description("Error")] SyncError = Error,
        [System.ComponentModel.Description("Error")] ErrorResponse = Error,
        [System.ComponentModel.Description("Error")] Fail = Error,

        /// <summary>
        /// The server confirmed the delete.
        /// </summary>
        [System.ComponentModel.Description("Deleted")] NetOpDeleteOk = Deleted
    }
}
