/*
 * Base contract for sync services. States exposes a list of ServiceState entries, and subscribers
 * follow changes to them through StateChangedEvent with ServiceStatesArgs.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.CustomEventArgs;
using System;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.BaseComponents.BaseServices
{
    public interface IBaseSynchronisationService
    {
        event EventHandler<ServiceStatesArgs> StateChangedEvent;
        IList<ServiceState> States { get; }
    }
}
