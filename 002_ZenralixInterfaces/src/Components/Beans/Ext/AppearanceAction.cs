/*
 * Comparison operators for appearance rules. EQUALS, with value 0, is the default.
 */
namespace Zenralix.Interfaces.Components.Beans.Ext
{
    public enum AppearanceAction
    {
        EQUALS = 0,
        NOT_EQUALS = 1,
        MORE = 2,
        LESS = 3
    }
}
