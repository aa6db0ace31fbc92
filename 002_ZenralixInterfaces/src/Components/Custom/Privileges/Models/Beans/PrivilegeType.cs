namespace Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans
{
    // в том же порядке, в каком мыв базе ГИС "Мобильная карта"
    public enum PrivilegeType : byte
    {
        /// <summary>
        /// Values are powers of two, so they can be combined as flags; keep the numbers fixed.
        /// </summary>
        None = 0x00,
        Admin = 0x01,
        Read = 0x02,
        Rw = 0x04,

        // Other spellings of the levels above used by callers from other versions.

        /// <summary>
        /// The object is hidden from the user: no privilege.
        /// </summary>
        Hide = None,
        READ_ONLY = Read,
        USER = Rw,
        ALL = Admin
    }
}
