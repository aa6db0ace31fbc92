namespace Zenralix.Interfaces.Components.Custom.Objects.Models.Beans
{
    /// <summary>
    /// NeedSyncResources marks an object whose resources must be fetched again.
    /// </summary>
    public enum CustomObjectStatuses
    {
        NotDefined = 0,
        NeedSyncResources = 1,

        // Other spellings of the states above used by callers from other versions: the server has
        // a newer version of the object than the one stored locally.

        NotSynced = NeedSyncResources,
        HasNewWork = NeedSyncResources,
        AvailableUpdates = NeedSyncResources
    }
}
