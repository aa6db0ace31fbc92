/*
 * Byte-backed filter choice: skip filtering, by site, or by site category.
 */
namespace Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans
{
    public enum FilterType : byte
    {
        Skip = 0,
        BySite = 1,
        BySiteCategory = 2
    }
}
