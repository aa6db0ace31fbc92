using System;
using System.ComponentModel;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker.Beans;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker.Event;

namespace Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;

/// <summary>
/// Reports connectivity; both events carry the new status when internet or remote host status
/// changes.
/// </summary>
public interface IInternetConnectionChecker
{
   event EventHandler<NetworkConnectionStatusesArgs> ChangeInternetStatus;

   event EventHandler<NetworkConnectionStatusesArgs> ChangeRemoteHostStatus;

   /// <summary>
   /// Checks one named host, separate from the general remote host status.
   /// </summary>
   bool IsHostReachable(string host);

   NetworkConnectionStatuses RemoteHostStatus();

   NetworkConnectionStatuses InternetConnectionStatus();

   NetworkConnectionStatuses LocalWifiConnectionStatus();

   string NetworkType();

   /// <summary>
   /// Tells the checker whether the app is in foreground or background.
   /// </summary>
   void SetAppMode(AppState mode);

   bool IsReallyOnline();
}

/// <summary>
/// Stored in a byte; Description texts give readable labels, so keep values and texts in step.
/// </summary>
public enum NetworkConnectionStatuses: byte
{
   [Description("Not reachable")] NotReachable = 0,

   [Description("Reachable via carrier data network")] ReachableViaCarrierDataNetwork = 1,

   [Description("Poor reachable via carrier data network")] PoorReachableViaCarrierDataNetwork = 2,

   [Description("Reachable via Wi-Fi network")] ReachableViaWiFiNetwork = 3,

   [Description("Poor reachable via Wi-Fi network")] PoorReachableViaWiFiNetwork = 4,

   // Spellings used by older callers. Each alias repeats its target's Description.

   // Offline: every "no connection" spelling is NotReachable.
   [Description("Not reachable")] Unreachable = NotReachable,
   [Description("Not reachable")] Offline = NotReachable,
   [Description("Not reachable")] OFFLINE = NotReachable,
   [Description("Not reachable")] NO_CONNECTION = NotReachable,
   [Description("Not reachable")] Disconnected = NotReachable,
   [Description("Not reachable")] InternetOff = NotReachable,
   [Description("Not reachable")] NoInternet = NotReachable,
   [Description("Not reachable")] Down = NotReachable,
   [Description("Not reachable")] ERROR = NotReachable,

   // The platform checker's names: Wifi / Reachable (cellular) and their poor variants.
   [Description("Reachable via Wi-Fi network")] Wifi = ReachableViaWiFiNetwork,
   [Description("Reachable via carrier data network")] Reachable = ReachableViaCarrierDataNetwork,
   [Description("Poor reachable via Wi-Fi network")] WifiPoor = PoorReachableViaWiFiNetwork,
   [Description("Poor reachable via carrier data network")] ReachablePoor = PoorReachableViaCarrierDataNetwork,

   // The tab bar's four online names are case labels of one switch, so they stay four distinct
   // values: the two good ones go to the reachable values, the two bad ones to the poor values.
   [Description("Reachable via Wi-Fi network")] Online = ReachableViaWiFiNetwork,
   [Description("Reachable via carrier data network")] OnlineOnlyHostAlive = ReachableViaCarrierDataNetwork,
   [Description("Poor reachable via Wi-Fi network")] BadInternet = PoorReachableViaWiFiNetwork,
   [Description("Poor reachable via carrier data network")] BadInternetOnlyHostAlive = PoorReachableViaCarrierDataNetwork,

   /// <summary>
   /// "Remote host reachable" in the form presenter; the enum has no network-neutral reachable
   /// value, so it is the default reachable status (Wi-Fi, the checker's fallback profile).
   /// </summary>
   [Description("Reachable via Wi-Fi network")] Ok = ReachableViaWiFiNetwork,
}
