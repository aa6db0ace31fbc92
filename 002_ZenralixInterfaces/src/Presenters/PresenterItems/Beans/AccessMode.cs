namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans
{
    /// <summary>
    /// Show means the form is opened read-only.
    /// </summary>
    public enum AccessMode : byte
    {
        Normal,
        Show
    }
}
