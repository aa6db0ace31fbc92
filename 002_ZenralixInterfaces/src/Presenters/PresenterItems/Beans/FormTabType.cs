using System.ComponentModel;

namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans
{
    /// <summary>
    /// Description strings match member names.
    /// </summary>
    public enum FormTabType : byte
    {
        [Description("Default")]
        Default,
        [Description("Custom")]
        Custom,

        // Other spellings from callers of other versions: tabs built from the form layout are
        // Custom; the single tab of a form without a layout is Default.
        [Description("Default")]
        Detail = Default,
        [Description("Custom")]
        Tab = Custom
    }
}
