/*
 * Byte-backed text alignment codes: 0 horizontal, 1 left, 2 right.
 */
namespace Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans
{
    public enum FontAlign : byte
    {
        Horizontal = 0x00,
        Left = 0x01,
        Right = 0x02
    }
}
