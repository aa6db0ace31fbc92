namespace Zenralix.Interfaces.Components.ApplicationSettings.Controllers.Beans.Attributes
{
    /// <summary>
    /// How custom object metadata is synced, read from the tens digit of the co_sync remote
    /// setting: one request per resource, from the archive always, or from the archive when the
    /// local setting asks for it.
    /// </summary>
    public enum CoSyncMode
    {
        Requests = 0,
        Archives = 1,
        Conditional = 2
    }
}
