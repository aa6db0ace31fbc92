/*
 * Checks the location state on demand and declares an event for changes. LocationStateAction lists
 * Ok, LockClient and NotDefined, with NotDefined set to 100.
 */
using System;

namespace Zenralix.Interfaces.Components.Services.LocationStateChecker;

public enum LocationStateAction : byte {
    Ok,
    LockClient,
    NotDefined = 100
}

public interface ILocationStateCheckerService {
    event EventHandler<LocationStateEventArgs>? LocationStateChangeEvent;
    void CheckLocationState();
}
