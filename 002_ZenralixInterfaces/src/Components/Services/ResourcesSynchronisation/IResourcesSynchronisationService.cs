/*
 * Resource sync built on the base synchronisation contract, adding a single SyncResources call.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseServices;

namespace Zenralix.Interfaces.Components.Services.ResourcesSynchronisation;

public interface IResourcesSynchronisationService : IBaseSynchronisationService
{
    void SyncResources();
}
