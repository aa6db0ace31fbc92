/*
 * Location tracking: restart or stop it, read the latest point and its time, query GPS, GLS and
 * mock-location state, and listen for authorization and update events.
 */
using System;

namespace Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;

public interface ILocationProvider
{
   event EventHandler AuthorizationChangedEvent;

   event EventHandler LocationUpdatedEvent;

   void RestartTracking();

   void StopWork();

   LocationPoint GetActualLocationPoint();

   DateTime GetActualLocationPointTime();

   bool IsGpsOn();

   bool IsGlsOn();

   bool IsMockLocationsAllowed();
}
