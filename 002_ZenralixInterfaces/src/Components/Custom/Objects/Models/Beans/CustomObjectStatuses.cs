namespace Zenralix.Interfaces.Components.Custom.Objects.Models.Beans
{
    /// <summary>
    /// NeedSyncResources marks an object whose resources must be fetched again.
    /// </summary>
    public enum CustomObjectStatuses
    {
        NotDefined = 0,
        NeedSyncResources = 1
    }
}
