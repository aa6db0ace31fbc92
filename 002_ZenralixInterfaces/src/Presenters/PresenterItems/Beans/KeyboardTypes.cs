/*
 * Byte-backed input keyboard kinds; Integer is 0, so an unset value means Integer.
 */
namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans
{
    public enum KeyboardTypes : byte
    {
        Integer,
        Float,
        Text
    }
}
