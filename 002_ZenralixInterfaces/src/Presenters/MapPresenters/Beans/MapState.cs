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
        UpdatingPoints
    }
}
