/*
 * Memory-optimisation contract whose only call works on the logs directory.
 */
namespace Zenralix.Interfaces.Components.Services.MemoryOptimization;

public interface IMemoryOptimizationService
{
    void OptimizeLogsDirectory();
}
