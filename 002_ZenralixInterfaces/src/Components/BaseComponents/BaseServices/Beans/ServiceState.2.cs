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
        Translations = 8
    }

    /// <summary>
    /// Lifecycle of one resource sync, from Waiting to Completed or Error.
    /// </summary>
    public enum ServiceStateValue : byte
    {
        [Description("waiting")] Waiting = 0,

        [Description("in-progress")] InProgress = 1,

        [Description("completed")] Completed = 2,

        [Description("error")] Error = 3
    }
}
