/*
 * Synchronises custom object resources in the foreground or in the background, each with an IfNeed
 * variant. It declares start and stop events that share one argument type.
 */
using System;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation.EventsArgs;

namespace Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation;

public interface ICustomObjectSynchronisationService
{
    event EventHandler<CustomObjectSynchronisationServiceEventArgs>? StartSynchronisationEvent;
    event EventHandler<CustomObjectSynchronisationServiceEventArgs>? StopSynchronisationEvent;

    int RetryTime { get; set; }

    void SyncCOResourcesIfNeed();
    /// <summary>
    /// coIdFilter defaults to -1 when the caller passes no id.
    /// </summary>
    void SyncCOResources(int coIdFilter = -1);
    void SyncCOResourcesInBG();
    void SyncCOResourcesInBGIfNeed();
}
