namespace Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans
{
    /// <summary>
    /// Label is 0xFF, not 1, so code must not treat this as a small ordered range.
    /// </summary>
    public enum LayoutCellVisibilityType : byte
    {
        Field = 0x00,
        Label = 0xFF,

        // Other spellings from callers of other versions: cells that show a field.
        FIELD = Field,
        Visible = Field
    }
}
