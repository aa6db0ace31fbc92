/*
 * Gives database-level figures, instance count and average attachment count, plus a full clear.
 */
namespace Zenralix.Interfaces.Components.Custom.Instances.Models;

public interface ICustomInstanceModelDb
{
    public int GetInstancesCount();
    public int GetAverageCountAttachments();

    public void ClearInstances();
}
