namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
    /// <summary>
    /// Comment sync state. It is separate from the record statuses, and NeedDelete marks comments
    /// that must be deleted on the server first.
    /// </summary>
    public enum CustomCommentStatuses
    {
        NotSynced = 0,
        NeedSync = 1,
        Synced = 2,
        NeedDelete = 3,
        Error = 4,

        // Other spellings of the states above used by callers from other versions.

        /// <summary>
        /// Stored locally and still to be sent; these are the comments GetNotSyncComments returns.
        /// </summary>
        Submitted = NeedSync,
        New = NeedSync,
        Added = NeedSync,
        WAITING_FOR_CREATION = NeedSync,

        Ok = Synced,
        AboutToDelete = NeedDelete,
        Errors = Error
    }
}
