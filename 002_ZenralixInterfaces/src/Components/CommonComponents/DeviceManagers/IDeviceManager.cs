/*
 * Describes the device-facing service: identifiers, carrier code, app version, push token,
 * background flag, platform strings and clock format, plus vibration, a jailbreak check and a
 * permission-change event.
 */
using System;

namespace Zenralix.Interfaces.Components.CommonComponents.DeviceManagers;

public interface IDeviceManager
{
   event EventHandler OnPermissionChanged;

   string DeviceIdentifier { get; }

   string SubscriberId { get; }

   int Mnc { get; }

   int VersionCode { get; }

   string FcmToken { get; set; }

   bool IsBackgroundMode { get; set; }

   string Model { get; }

   string OperatingSystem { get; }

   string Version { get; }

   string Platform { get; }
   bool Is24HourFormat { get; }

   void Vibrate(long duration);

   bool IsDeviceJailbroken();
}
