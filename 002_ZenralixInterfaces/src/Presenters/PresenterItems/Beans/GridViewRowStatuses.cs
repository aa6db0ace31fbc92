using System.ComponentModel;

namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans
{
    /// <summary>
    /// Per-row sync status; Description gives the display text, with spaces in some names.
    /// </summary>
    public enum GridViewRowStatuses : byte
    {
        [Description("Not Defined")]
        NotDefined,
        [Description("Need Sync")]
        NeedSync,
        [Description("Synchronized")]
        Synchronized,
        [Description("Updating")]
        Updating,
        [Description("Editing")]
        Editing,
        [Description("Creating")]
        Creating,
        [Description("Deleting")]
        Deleting,
        [Description("Error")]
        Error,
        [Description("Deleted")]
        Deleted
    }
}
