/*
 * Sync worker contract for instances. The sync calls cover all instances, with an optional
 * per-iteration callback, edited instances of one object, with viewId defaulting to -1, and
 * locally edited instances; each returns a ResourceOperationResult. SyncOnlyUpdates returns
 * nothing. The two events carry CustomItemsIdsArgs, and SwitchMode toggles background mode.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.EventsArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using System;

namespace Zenralix.Interfaces.Components.Workers.PeriodicSync
{
    public interface IPeriodicSyncWorker
    {
        event EventHandler<CustomItemsIdsArgs> SendingEditedOnGridEvent;
        event EventHandler<CustomItemsIdsArgs> SendCompleteEvent;

        ResourceOperationResult SyncInstances(Action<string> beforeSyncIteration = null);

        ResourceOperationResult SyncEditedInstancesBy(int coId, int viewId = -1);

        ResourceOperationResult SyncLocallyEditedInstances();
        void SyncOnlyUpdates();

        void SwitchMode(bool isBackground);
    }
}
