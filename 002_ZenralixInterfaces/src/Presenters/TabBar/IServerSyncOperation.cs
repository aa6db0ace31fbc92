/*
 * Declares a sync operation source offering its last sync time, state value, message and a change
 * event.
 */
using System;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;

namespace Zenralix.Interfaces.Presenters.TabBar
{
    public interface IServerSyncOperation
    {
        event EventHandler StatesChangedEvent;
        string GetLastSyncTime();
        ServiceStateValue GetStateValue();
        string GetMessage();
    }
}
