namespace Zenralix.Interfaces.Presenters.ServerSync.Beans
{
    /// <summary>
    /// Stored as byte; the values run in order from Waiting to Completed.
    /// </summary>
    public enum ServerSyncStatus : byte
    {
        Waiting,
        InProgress,
        Completed
    }
}
