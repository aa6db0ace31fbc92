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
        NeedSync = 1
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
        Down = 100
    }

}
