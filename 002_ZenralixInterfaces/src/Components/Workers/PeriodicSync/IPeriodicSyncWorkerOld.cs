/*
 * Reduced sync contract offering only SyncInstances, with an optional per-iteration callback, and
 * SwitchMode for background mode.
 */
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using System;

namespace Zenralix.Interfaces.Components.Workers.PeriodicSync
{
    public interface IPeriodicSyncWorkerOld
    {
        ResourceOperationResult SyncInstances(Action<string> beforeSyncIteration = null);

        void SwitchMode(bool isBackground);
    }
}
