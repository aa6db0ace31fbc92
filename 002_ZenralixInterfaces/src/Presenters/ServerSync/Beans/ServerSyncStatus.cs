namespace Zenralix.Interfaces.Presenters.ServerSync.Beans
{
    /// <summary>
    /// Stored as byte; the values run in order from Waiting to Completed.
    /// </summary>
    public enum ServerSyncStatus : byte
    {
        Waiting,
        InProgress,
        Completed,

        /// <summary>
        /// A resource whose last sync step did not complete (not synchronized).
        /// </summary>
        CHANGED = 3,

        // Older spellings.
        SYNCHRONIZING = InProgress,
        Pending = InProgress,
        SYNCHRONIZED = Completed,
        Done = Completed
    }
}
