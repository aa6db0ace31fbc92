/*
 * Declares a sync status list; StatesChangedEvent tells callers when to read GetItems again.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Presenters.ServerSync.Beans;

namespace Zenralix.Interfaces.Presenters.ServerSync
{
    public interface IServerSyncPresenter
    {
        event EventHandler StatesChangedEvent;
        IList<ServerSyncItem> GetItems();
    }
}
