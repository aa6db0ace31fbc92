/*
 * Byte-backed shift states; the values are 0, 1, 2 and 4, so Off is 4, not 3.
 */
namespace Zenralix.Interfaces.Components.UserProfiles.Models.Beans
{
    public enum ShiftStatus : byte
    {
        On = 0,
        IdleOn = 1,
        IdleOff = 2,
        Off = 4
    }
}
