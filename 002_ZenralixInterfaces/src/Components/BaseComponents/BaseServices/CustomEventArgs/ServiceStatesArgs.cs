/*
 * Event arguments that carry a list of service states.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;

namespace Zenralix.Interfaces.Components.BaseComponents.BaseServices.CustomEventArgs;

public class ServiceStatesArgs : EventArgs
{
    public IList<ServiceState> Value { get; }

    public ServiceStatesArgs(IList<ServiceState> value)
    {
        // Copies the list so later changes to the caller's list do not show here; passing null
        // throws ArgumentNullException.
        Value = new List<ServiceState>(value);
    }
}
