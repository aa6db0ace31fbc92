/*
 * Byte-backed dialog button kinds; Default is 0, the type's default value.
 */
namespace Zenralix.Interfaces.Presenters.PresenterItems.Beans
{
    public enum DialogActionTypes : byte
    {
        Default,
        Cancel,
        Destructive
    }
}
