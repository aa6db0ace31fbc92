using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
    /// <summary>
    /// ActionsOnly shows the form for its actions only; the Description strings are the server
    /// names.
    /// </summary>
    public enum FormModes
    {
        [Description("normal")]
        Normal = 0,
        
        [Description("actions_only")]
        ActionsOnly = 1,

        // Other spellings from callers of other versions: a map view opened from a view or a
        // report, not from an action result, gets the normal mode.
        [Description("normal")]
        Create = Normal,

        [Description("normal")]
        View = Normal
    }
}
