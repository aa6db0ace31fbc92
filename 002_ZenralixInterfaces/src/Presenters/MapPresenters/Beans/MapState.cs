using System.ComponentModel;

namespace Zenralix.Interfaces.Presenters.MapPresenters.Beans
{
    /// <summary>
    /// Description strings match the member names, so text lookup and ToString agree.
    /// </summary>
    public enum MapState
    {
        [Description("Nop")] 
        Nop,
        
        [Description("Synchronizing")]
        Synchronizing,
        [Description("SynchronizingTwoStages")]
        SynchronizingTwoStages,
        
        [Description("UpdatingArea")]
        UpdatingArea,
        
        [Description("UpdatingPoints")]
        UpdatingPoints,

        /// <summary>
        /// Full background sync of the map view, followed by an UpdatingArea step.
        /// </summary>
        [Description("PortalBgSync")]
        PortalBgSync = 5,

        // Older spellings. Each alias repeats its target's Description, so GetDescription gives
        // the same text whichever name the value prints as.

        /// <summary>
        /// Idle; must be 0 because a fresh presenter starts in the default state.
        /// </summary>
        [Description("Nop")]
        None = Nop,

        /// <summary>
        /// Sync of the visible area with the portal.
        /// </summary>
        [Description("Synchronizing")]
        PortalSync = Synchronizing,

        [Description("UpdatingPoints")]
        UpdatePoints = UpdatingPoints
    }
}
