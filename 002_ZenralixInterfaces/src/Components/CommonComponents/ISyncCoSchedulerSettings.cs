/*
 * Exposes the single read-only CoUpdateIntervalMin value.
 */
namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface ISyncCoSchedulerSettings
    {
        int CoUpdateIntervalMin { get; }
    }
}
