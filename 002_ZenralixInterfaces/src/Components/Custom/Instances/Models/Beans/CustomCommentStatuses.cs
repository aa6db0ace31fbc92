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
        Error = 4
    }
}
