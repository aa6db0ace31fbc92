namespace Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans
{
    /*
     * В БД храним:
     * "none" -> 0
     * "asc" -> 1
     * "desc" -> 2
     */
    public enum LayoutSortOrder : byte
    {
        /// <summary>
        /// The numbers match the stored mapping in the comment above.
        /// </summary>
        None = 0x00,
        Asc = 0x01,
        Desc = 0x02,

        // Other spellings from callers of other versions.
        NONE = None,
        NotSorted = None,
        DoNotSort = None,
        Default = None,
        Ascending = Asc,
        Descending = Desc,
        DESC = Desc
    }
}
