using System.ComponentModel;

namespace Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans
{
    /// <summary>
    /// The byte values and Description texts identify resources in state reports, so keep existing
    /// values stable.
    /// </summary>
    public enum ServiceStateResource : byte
    {
        [Description("unknown")] Unknown = 0,

        [Description("settings")] Settings = 1,

        [Description("users")] Users = 2,

        [Description("custom objects models")] Models = 3,

        [Description("custom objects privileges")]
        Privileges = 4,

        [Description("co records")] Records = 5,

        [Description("custom objects journals")]
        Journals = 6,

        [Description("co records custom sync")]
        CustomRecords = 7,

        [Description("translations")] 
        Translations = 8,

        // Names used by the record sync service for its two steps.

        /// <summary>
        /// Record step that runs the custom sync tasks.
        /// </summary>
        [Description("co records custom sync")]
        CIs = CustomRecords,

        /// <summary>
        /// Record step that runs the periodic record sync per custom object.
        /// </summary>
        [Description("co records")] COs = Records
    }

    /// <summary>
    /// Lifecycle of one resource sync, from Waiting to Completed or Error.
    /// </summary>
    public enum ServiceStateValue : byte
    {
        [Description("waiting")] Waiting = 0,

        [Description("in-progress")] InProgress = 1,

        [Description("completed")] Completed = 2,

        [Description("error")] Error = 3,

        // Spellings used by the sync services and the presenters. The four lifecycle states stay
        // distinct: not started, running, finished and failed.

        /// <summary>
        /// Not started yet (idle, or queued behind another resource).
        /// </summary>
        [Description("waiting")] None = Waiting,
        [Description("waiting")] NONE = Waiting,
        [Description("waiting")] Idle = Waiting,

        /// <summary>
        /// The resource is being synchronised now. WillSync marks the resource whose step is
        /// running; BUSY and Progress are how presenters test for a running sync.
        /// </summary>
        [Description("in-progress")] Synchronizing = InProgress,
        [Description("in-progress")] Progress = InProgress,
        [Description("in-progress")] PROCESS = InProgress,
        [Description("in-progress")] Run = InProgress,
        [Description("in-progress")] BUSY = InProgress,
        [Description("in-progress")] WillSync = InProgress,

        [Description("completed")] Synchronized = Completed,
        [Description("completed")] Synchronised = Completed,
        [Description("completed")] Success = Completed,
        [Description("completed")] SUCCESS = Completed,

        [Description("error")] ERROR = Error,
        [Description("error")] Wrong = Error,

        /// <summary>
        /// The server sync list's "not synchronized" state: a step that did not complete.
        /// </summary>
        [Description("error")] Changed = Error
    }
}
