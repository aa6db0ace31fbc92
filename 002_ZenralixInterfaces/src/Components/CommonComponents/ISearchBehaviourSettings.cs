/*
 * Read-write search thresholds; the same two values also appear read-only in the remote settings.
 */
namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface ISearchBehaviourSettings
    {
        int NumberCharsPerformSearch { get; set; }
        int InputDelayPerformSearch { get; set; }

    }
}
