namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
    /// <summary>
    /// Record sync state kept by the client; the numeric values are what gets stored, so they must
    /// not be renumbered.
    /// </summary>
    public enum CustomInstancesUpdateStatuses : byte
    {
        [System.ComponentModel.Description("Synced")]
        Synced = 0,
        
        [System.ComponentModel.Description("NeedSync")]
        NeedSync = 1,

        // Other spellings of the states above used by callers from other versions. Each alias
        // repeats its target's description, because GetDescription looks the attribute up by the
        // name that ToString returns, which may be the alias.

        [System.ComponentModel.Description("Synced")] Actual = Synced,

        /// <summary>
        /// The server reports changes for the object's records that are not loaded yet.
        /// </summary>
        [System.ComponentModel.Description("NeedSync")] ForceUpdate = NeedSync,
        [System.ComponentModel.Description("NeedSync")] HasNewWork = NeedSync,
        [System.ComponentModel.Description("NeedSync")] AvailableUpdates = NeedSync
    }

    /// <summary>
    /// The Description strings are the wire names sent to the server, so renaming a member is fine
    /// but changing a Description is not.
    /// </summary>
    public enum RequestSyncType : byte
    {
        [System.ComponentModel.Description("all")]
        All = 0,
        
        [System.ComponentModel.Description("after_time")]
        AfterTime = 100
    }

    /// <summary>
    /// Direction of a sync request; the numbers are spaced out, so code must not assume the values
    /// run in sequence.
    /// </summary>
    public enum RequestDirection : byte
    {
        [System.ComponentModel.Description("up")]
        Up = 0,

        [System.ComponentModel.Description("down")]
        Down = 100,

        /// <summary>
        /// Another spelling of Up (records changed after the given time); it repeats Up's wire
        /// name.
        /// </summary>
        [System.ComponentModel.Description("up")]
        Future = Up
    }

}
