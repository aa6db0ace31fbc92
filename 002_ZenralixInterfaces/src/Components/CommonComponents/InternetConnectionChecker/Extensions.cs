/*
 * A network status counts as reachable only if it is WiFi-reachable or carrier-data-reachable;
 * every other status gives false.
 */
namespace Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker
{
  public static class Extensions
  {
    public static bool IsReachable(this NetworkConnectionStatuses status)
    {
      return status == NetworkConnectionStatuses.ReachableViaWiFiNetwork ||
        status == NetworkConnectionStatuses.ReachableViaCarrierDataNetwork;
    }
  }
}
