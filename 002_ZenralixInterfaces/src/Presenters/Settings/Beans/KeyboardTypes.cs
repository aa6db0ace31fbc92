namespace Zenralix.Interfaces.Presenters.Settings.Beans
{
    /// <summary>
    /// Settings keyboard choice, separate from the form KeyboardTypes.
    /// </summary>
    public enum KeyboardTypes : byte
    {
        Default,
        Numeric,

        // Other spellings from callers of other versions.
        Plain = Default,
        Integer = Numeric
    }
}
