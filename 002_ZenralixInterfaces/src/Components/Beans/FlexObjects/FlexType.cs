/*
 * Lists the field types of flex objects as byte values, each with its Description text. Several
 * extra names alias the same values.
 */
using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects
{
    /// <summary>
    /// Stored as a byte, so any new member must stay within 0 to 255.
    /// </summary>
    public enum FlexType : byte
    {
        /// <summary>
        /// Zero, so an unset FlexType reads as Unknown.
        /// </summary>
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
        Inventory = 9,

        // Other spellings from callers of other versions. FlexTypeString.GetValue switches on the
        // value, so these give the same server text as the members they stand for.
        [System.ComponentModel.Description("Check")]
        CHECK = Check,

        [System.ComponentModel.Description("Text")]
        TEXT = Text,

        /// <summary>
        /// NUMBER aliases Numeric even though the spelling differs, not only the case.
        /// </summary>
        [System.ComponentModel.Description("Numeric")]
        NUMBER = Numeric,

        [System.ComponentModel.Description("Date")]
        DATE = Date,

        [System.ComponentModel.Description("Time")]
        TIME = Time,

        [System.ComponentModel.Description("Enum")]
        ENUM = Enum,

        [System.ComponentModel.Description("Media")]
        MEDIA = Media,

        /// <summary>
        /// FlexFolder's own type is Set.
        /// </summary>
        [System.ComponentModel.Description("Set")]
        Folder = Set,

        /// <summary>
        /// Set, Folder and FOLDER all share the value 8, so ToString and Enum.GetName may return
        /// any of the three; compare values rather than names.
        /// </summary>
        [System.ComponentModel.Description("Set")]
        FOLDER = Set
    }
}
