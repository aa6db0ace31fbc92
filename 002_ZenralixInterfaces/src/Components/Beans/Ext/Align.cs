/*
 * Three layout alignments. HORIZONTAL is 0, the default for an unset field.
 */
namespace Zenralix.Interfaces.Components.Beans.Ext
{
    public enum Align
    {
        HORIZONTAL = 0,
        LEFT = 1,
        RIGHT = 2
    }
}
