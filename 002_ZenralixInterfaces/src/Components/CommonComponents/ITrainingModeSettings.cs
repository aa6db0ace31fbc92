/*
 * Exposes a read-only flag telling whether training mode is on.
 */
namespace Zenralix.Interfaces.Components.CommonComponents;

public interface ITrainingModeSettings
{
   bool IsTrainingMode { get; }
}
