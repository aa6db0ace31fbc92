/*
 * Quick sync contract with a void SyncData, a SyncDataSync variant and a StateChangeEvent that
 * carries string state.
 */
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using System;

namespace Zenralix.Interfaces.Components.Workers.DataCachingWorkers
{
    public interface IDataQuickCachingWorker
    {
        event EventHandler<StringEventArgs> StateChangeEvent;

        void SyncData();

        void SyncDataSync();
    }
}
