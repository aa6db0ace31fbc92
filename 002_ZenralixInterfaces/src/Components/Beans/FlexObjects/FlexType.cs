using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects
{
    /// <summary>
    /// Field kinds. The byte values may be persisted, so add new kinds at the end.
    /// </summary>
    public enum FlexType : byte
    {
        [System.ComponentModel.Description("Unknown")]
        Unknown = 0,

        [System.ComponentModel.Description("Check")]
        Check = 1,

        [System.ComponentModel.Description("Text")]
        Text = 2,

        [System.ComponentModel.Description("Numeric")]
        Numeric = 3,

        [System.ComponentModel.Description("Date")]
        Date = 4,

        [System.ComponentModel.Description("Time")]
        Time = 5,

        [System.ComponentModel.Description("Enum")]
        Enum = 6,

        [System.ComponentModel.Description("Media")]
        Media = 7,

        [System.ComponentModel.Description("Set")]
        Set = 8,

        [System.ComponentModel.Description("Inventory")]
        Inventory = 9
    }
}
