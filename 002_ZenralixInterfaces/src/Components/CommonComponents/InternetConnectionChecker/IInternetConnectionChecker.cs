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
}
