/*
 * Location tracking options (accuracy, activity type and distance filter), with an event for
 * changes.
 */
using System;

namespace Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;

public interface ILocationSettings
{
   event EventHandler LocationSettingsChanged;

   AccuracyType DesiredAccuracy { get; set; }

   ActivityType ActivityType { get; set; }

   double DistanceFilter { get; set; }
}
