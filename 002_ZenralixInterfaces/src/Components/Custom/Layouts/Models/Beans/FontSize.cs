/*
 * Byte-backed font size codes: 0 normal, 1 large, 2 small.
 */
namespace Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans
{
    public enum FontSize : byte
    {
        Normal = 0x00,
        Large = 0x01,
        Small = 0x02
    }
}
