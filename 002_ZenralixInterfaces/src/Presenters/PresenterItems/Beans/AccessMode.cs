namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans
{
    /// <summary>
    /// Show means the form is opened read-only.
    /// </summary>
    public enum AccessMode : byte
    {
        Normal,
        Show,

        /// <summary>
        /// No access mode given by the caller (only another version of the product has it).
        /// </summary>
        ACCESS_MODE_UNDEFINED = 2
    }
}
