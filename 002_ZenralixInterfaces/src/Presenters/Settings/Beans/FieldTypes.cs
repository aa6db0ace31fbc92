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
        
        ReadonlyField = 4
    }
}
