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
        Deleted,

        // Row states that only other versions of the product have; they mirror the record states
        // of the same names in CustomInstanceStatuses.
        [Description("Closed")]
        Closed = 9,
        [Description("Rejected")]
        Rejected = 10,
        [Description("Waiting Close")]
        WaitingClose = 11,

        // Other spellings of the states above used by callers from other versions. Each alias
        // repeats its target's description, because GetDescription looks the attribute up by the
        // name that ToString returns, which may be the alias.
        [Description("Synchronized")]
        Opened = Synchronized,
        [Description("Need Sync")]
        Waiting = NeedSync,
        [Description("Editing")]
        Edit = Editing,
        [Description("Creating")]
        New = Creating,
        [Description("Deleting")]
        WaitingDelete = Deleting
    }
}
