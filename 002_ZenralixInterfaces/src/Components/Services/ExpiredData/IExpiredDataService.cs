/*
 * Single-call contract for clearing expired instances.
 */
namespace Zenralix.Interfaces.Components.Services.ExpiredData;

public interface IExpiredDataService
{
    void ClearExpiredInstances();
}
