/*
 * Stores the time the position was last tracked, as a long.
 */
namespace Zenralix.Interfaces.Components.Services.PositionTracking
{
    public interface IPositionTrackingSettings
    {
        long TimeOfLastPositionTracking { get; set; }
    }
}
