/*
 * Immutable record of one service resource's state at a given time, with an optional message that
 * defaults to an empty string rather than null.
 */
using System;

namespace Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;

public class ServiceState
{
    public ServiceStateResource Resource { get; }

    public ServiceStateValue State { get; }

    public DateTime Date { get; }

    public string Message { get; }

    public ServiceState(ServiceStateResource resource, ServiceStateValue state, DateTime date, string message = "")
    {
        Resource = resource;
        State = state;
        Date = date;
        Message = message;
    }
}
