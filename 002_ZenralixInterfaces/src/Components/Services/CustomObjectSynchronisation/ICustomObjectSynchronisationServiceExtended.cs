using Zenralix.Interfaces.Components.BaseComponents.BaseServices;

namespace Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation;

/// <summary>
/// The object sync service together with its per-resource states and state-change event, for
/// callers that show sync progress.
/// </summary>
public interface ICustomObjectSynchronisationServiceExtended : ICustomObjectSynchronisationService, IBaseSynchronisationService
{
}
