namespace Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans
{
    /// <summary>
    /// WereChanges marks presaved data that differs from what was saved.
    /// </summary>
    public enum PresaveStatuses : byte
    {
        Default = 0x00,
        WereChanges = 0x01,

        // Other spellings of the states above used by callers from other versions.

        /// <summary>
        /// Status of a draft that did not exist before (form save, script background action) or
        /// the fallback when no draft is stored: nothing changed yet.
        /// </summary>
        new_ = Default,
        CREATED = Default,
        NotForPost = Default,

        Changed = WereChanges,
        Unsaved = WereChanges
    }
}
