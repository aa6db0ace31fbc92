/*
 * Byte-backed user role values: None is zero, and Admin, Read and Rw are 1, 2 and 4.
 */
namespace Zenralix.Interfaces.Components.UserProfiles.Models.Beans
{
    public enum UserRoleType : byte
    {
        None = 0,
        Admin = 1,
        Read = 2,
        Rw = 4
    }
}
