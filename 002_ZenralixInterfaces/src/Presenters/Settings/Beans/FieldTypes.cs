namespace Zenralix.Interfaces.Presenters.Settings.Beans
{
    /// <summary>
    /// Value 3 is skipped; ReadonlyField is pinned at 4, so stored numbers stay valid.
    /// </summary>
    public enum FieldTypes : byte
    {
        EditField,
        Switch,
        Enum,
        
        ReadonlyField = 4,

        // Other spellings from callers of other versions (settings presenter and view model).
        Text = EditField,
        String = EditField,
        Boolean = Switch,
        Spinner = Enum,
        Selection = Enum,
        Label = ReadonlyField,
        Action = ReadonlyField
    }
}
