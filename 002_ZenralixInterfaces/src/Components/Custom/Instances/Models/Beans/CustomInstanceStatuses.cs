namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
    /// <summary>
    /// Lifecycle of a record on the device. The byte values are persisted with each record, so new
    /// states go at the end and existing numbers stay fixed.
    /// </summary>
    public enum CustomInstanceStatuses : byte
    {
        [System.ComponentModel.Description("Not Defined")]
        NotDefined = 0,

        [System.ComponentModel.Description("Need Sync")]
        NeedSync = 1,
        
        [System.ComponentModel.Description("Synchronized")]
        Synchronized = 2,
        
        [System.ComponentModel.Description("Updating")]
        Updating = 3,
        
        [System.ComponentModel.Description("Editing")]
        Editing = 4,
        
        [System.ComponentModel.Description("Creating")]
        Creating = 5,
        
        [System.ComponentModel.Description("Deleting")]
        Deleting = 6,
        
        /// <summary>
        /// Error is a state of its own, so a record that failed to sync can be found separately
        /// from records that still need sync.
        /// </summary>
        [System.ComponentModel.Description("Error")]
        Error = 7,
        
        [System.ComponentModel.Description("Deleted")]
        Deleted = 8
    }
}
