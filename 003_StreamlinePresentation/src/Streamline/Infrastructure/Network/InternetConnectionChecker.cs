/*
 * Tracks three statuses (internet, local Wi-Fi and remote host) from MAUI connectivity and an HTTP
 * probe, and raises events when the internet or remote-host status changes. The constructor
 * subscribes to settings changes, which rebuild the probe target and timer, and to connectivity
 * changes, which recompute every status. It then computes the initial state. While the app mode is
 * Background and connection checking is enabled, a 30-second timer sends a batch of HEAD requests
 * and turns the failure percentage into Good, Bad or Offline. That verdict is folded into the
 * remote-host status, and it is reapplied after every connectivity recomputation so a network
 * change does not erase it.
 */
using Streamline.Infrastructure.Network.Pingers.Beans;
using Microsoft.Maui.Networking;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker.Event;
using Zenralix.Interfaces.Components.Logger;

using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using NetworkConnectionStatuses = Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker.NetworkConnectionStatuses;
using Beans = Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker.Beans;

namespace Streamline.Infrastructure.Network
{
    public class InternetConnectionChecker : IInternetConnectionChecker
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<InternetConnectionChecker>();
        private const string DefaultHostName = "google.com";
        /// <summary>
        /// Timer period: 30000 ms, that is, one probe batch every 30 seconds.
        /// </summary>
        private const int PingIntervalMs = 30000;
        
        private readonly ISettings _settings;
        private readonly IConnectionCheckingSettings _connectionCheckingSettings;
        
        /// <summary>
        /// These statuses are written by UpdateAllStatuses and ProcessPingResult and read through
        /// the public getters.
        /// </summary>
        private NetworkConnectionStatuses _internetConnectionStatus;
        private NetworkConnectionStatuses _remoteHostStatus;
        private NetworkConnectionStatuses _localWifiConnectionStatus;
        private Beans.AppState _mode;
        private string _hostName;
        private System.Timers.Timer _pingTimer;
        /// <summary>
        /// The last probe verdict. IsReallyOnline requires it to be GoodConnection, and
        /// UpdateAllStatuses reapplies it once it is not Unknown.
        /// </summary>
        private CustomPingResults _lastPingResult;

        public event EventHandler<NetworkConnectionStatusesArgs> ChangeInternetStatus;
        public event EventHandler<NetworkConnectionStatusesArgs> ChangeRemoteHostStatus;

        public InternetConnectionChecker(ISettings settings, IConnectionCheckingSettings connectionCheckingSettings)
        {
            _settings = settings;
            _connectionCheckingSettings = connectionCheckingSettings;
            
            // Every settings change reruns ConfigChecker, which also rebuilds the timer.
            _settings.SettingsChanged += (_, _) => ConfigChecker();
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
            
            // ConfigChecker runs first so that _hostName is set before any probe starts.
            ConfigChecker();
            UpdateAllStatuses();
        }

        public NetworkConnectionStatuses InternetConnectionStatus() => _internetConnectionStatus;
        
        public NetworkConnectionStatuses LocalWifiConnectionStatus() => _localWifiConnectionStatus;
        
        public NetworkConnectionStatuses RemoteHostStatus() => _remoteHostStatus;

        /// <summary>
        /// Synchronous ICMP ping with a 3000 ms timeout, separate from the HTTP probe and its
        /// settings. A null or empty host, or any exception, gives false.
        /// </summary>
        public bool IsHostReachable(string host)
        {
            if (string.IsNullOrEmpty(host))
                return false;
                
            try
            {
                using var ping = new Ping();
                var reply = ping.Send(host, 3000);
                return reply.Status == IPStatus.Success;
            }
            catch
            {
                return false;
            }
        }

        public string NetworkType()
        {
            var connections = Connectivity.Current.ConnectionProfiles;
            var profiles = connections as ConnectionProfile[] ?? connections.ToArray();
            
            // Cellular is checked first, so a device with both cellular and Wi-Fi reports
            // "Cellular". Any other profile set reports "Offline".
            if (profiles.Contains(ConnectionProfile.Cellular)) return "Cellular";
            if (profiles.Contains(ConnectionProfile.WiFi)) return "Wi-Fi";
            return "Offline";
        }

        public void SetAppMode(Beans.AppState mode)
        {
            _mode = mode;
            // Background rebuilds the timer through SetupPingTimer, which still requires
            // ConnectionChecking. Any other mode stops the timer without disposing it, and
            // PerformPing also returns early outside Background.
            if (mode == Beans.AppState.Background) SetupPingTimer();
            else _pingTimer?.Stop();
        }

        /// <summary>
        /// After a GoodConnection result, ProcessPingResult leaves the status as Wifi or Reachable,
        /// so in practice this is false only while the last probe was not good or a later
        /// connectivity change set Unreachable.
        /// </summary>
        public bool IsReallyOnline() => _lastPingResult == CustomPingResults.GoodConnection && 
            (_remoteHostStatus == NetworkConnectionStatuses.Wifi || 
             _remoteHostStatus == NetworkConnectionStatuses.Reachable ||
             _remoteHostStatus == NetworkConnectionStatuses.WifiPoor ||
             _remoteHostStatus == NetworkConnectionStatuses.ReachablePoor);

        private void ConfigChecker()
        {
            // The scheme-stripped copy is used only to test for emptiness. A Host that is null,
            // empty or only a scheme falls back to the default host.
            var host = _settings.Host?.Replace("https://", "").Replace("http://", "").TrimEnd('/');
            // The probe goes to the server the settings name: Host carries its scheme (from
            // UseSecureConnection) and Port follows it.
            _hostName = string.IsNullOrEmpty(host) ? DefaultHostName : $"{_settings.Host.TrimEnd('/')}:{_settings.Port}";
            
            Logger.Debug(
                $"InternetChecker config: host = {_hostName}, " +
                $"ping size = {_connectionCheckingSettings.PingSize}, " +
                $"requests count = {_connectionCheckingSettings.RequestsCount}, " +
                $"timeout = {_connectionCheckingSettings.ResponseTimeout}s");
            
            // Every configuration change restarts the timer, so a changed host or setting takes
            // effect right away.
            SetupPingTimer();
        }

        private void SetupPingTimer()
        {
            // The old timer is stopped and disposed first so that repeated calls never leave two
            // timers firing. When the conditions below fail, no new timer is created.
            _pingTimer?.Stop();
            _pingTimer?.Dispose();

            if (_connectionCheckingSettings.ConnectionChecking && _mode == Beans.AppState.Background)
            {
                _pingTimer = new System.Timers.Timer(PingIntervalMs);
                _pingTimer.Elapsed += OnPingTimerElapsed;
                _pingTimer.AutoReset = true;
                _pingTimer.Start();
                
                // Perform immediate check
                _ = PerformPing();
            }
        }

        /// <summary>
        /// Must be async void to match the timer's event signature. PerformPing's catch keeps
        /// exceptions from escaping here.
        /// </summary>
        private async void OnPingTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            await PerformPing();
        }

        private async Task PerformPing()
        {
            if (_mode != Beans.AppState.Background) return;

            try
            {
                int successCount = 0;
                int failedCount = 0;
                
                // Requests run one after another, so a batch can take up to RequestsCount times
                // ResponseTimeout seconds.
                for (int i = 0; i < _connectionCheckingSettings.RequestsCount; i++)
                {
                    if (await IsHostReachableAsync(_hostName)) successCount++;
                    else failedCount++;
                }

                // Integer percentage: 1 failure out of 4 gives 25, and 3 out of 7 gives 300/7 =
                // 42. A RequestsCount of zero makes this division throw, which the catch reports
                // as Offline.
                int dataLoss = (100 * failedCount) / _connectionCheckingSettings.RequestsCount;

                CustomPingResults result;
                // Thresholds use strict greater-than. With Offline at 50 and Bad at 20, a loss of
                // 25 is Bad, while a loss of exactly 20 is still Good.
                if (dataLoss > _connectionCheckingSettings.OfflineConnectionDataLoss)
                    result = CustomPingResults.Offline;
                else if (dataLoss > _connectionCheckingSettings.BadConnectionDataLoss)
                    result = CustomPingResults.BadConnection;
                else
                    result = CustomPingResults.GoodConnection;

                ProcessPingResult(result);
            }
            catch (Exception ex)
            {
        Logger.Error("Ping error: " + ex.Message + " " + ex.StackTrace, ex);
                ProcessPingResult(CustomPingResults.Offline);
            }
        }

        /// <summary>
        /// A single static client is reused by every probe of every instance.
        /// </summary>
        private static readonly System.Net.Http.HttpClient SharedHttpClient = new();

        private async Task<bool> IsHostReachableAsync(string host)
        {
            try
            {
                // A host without a scheme, such as the default host, is probed over https. A
                // configured Host already carries its scheme.
                var url = host.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? host : $"https://{host}";
                // The token cancels after ResponseTimeout seconds, and that cancellation surfaces
                // as an exception below.
                using var cts = new System.Threading.CancellationTokenSource(
                    TimeSpan.FromSeconds(_connectionCheckingSettings.ResponseTimeout));
                
                using var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Head, url);
                // Any HTTP response, including error status codes, counts as reachable; only an
                // exception (network failure or timeout) returns false.
                using var response = await SharedHttpClient.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cts.Token);
                Logger.Debug($"IsHostReachableAsync: {url} -> HTTP {(int)response.StatusCode} {response.StatusCode}, reachable=True");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Debug($"IsHostReachableAsync: {host} failed -> {ex.GetType().Name}: {ex.Message}{(ex.InnerException != null ? " | Inner: " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message : "")}");
                return false;
            }
        }

        private void ProcessPingResult(CustomPingResults result)
        {
            var oldStatus = _remoteHostStatus;
            _lastPingResult = result;

            if (result == CustomPingResults.GoodConnection)
            {
                // A good result keeps an existing Wifi or Reachable. A poor or Unreachable status
                // is replaced by the base status for the current profile.
                if (_remoteHostStatus != NetworkConnectionStatuses.Wifi && 
                    _remoteHostStatus != NetworkConnectionStatuses.Reachable)
                {
                    _remoteHostStatus = GetBaseReachableStatus();
                }
            }
            else if (result == CustomPingResults.BadConnection)
            {
                // A bad result always becomes the poor variant of the base status, even when the
                // previous status was already good.
                _remoteHostStatus = GetPoorStatus(GetBaseReachableStatus());
            }
            else
            {
                // Offline, and any other value such as Unknown, marks the host unreachable.
                _remoteHostStatus = NetworkConnectionStatuses.Unreachable;
            }

            // The event fires only when the status actually changed from its value at entry.
            if (oldStatus != _remoteHostStatus)
            {
                ChangeRemoteHostStatus?.Invoke(this, new NetworkConnectionStatusesArgs(_remoteHostStatus));
            }
        }

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            UpdateAllStatuses();
        }

        private void UpdateAllStatuses()
        {
            var oldInternetStatus = _internetConnectionStatus;
            var oldRemoteStatus = _remoteHostStatus;
            
            var access = Connectivity.Current.NetworkAccess;
            
            if (access == NetworkAccess.Internet || access == NetworkAccess.ConstrainedInternet) 
            {
                var profiles = Connectivity.Current.ConnectionProfiles;
                // Internet access with neither a Wi-Fi nor a cellular profile still counts as
                // Wifi.
                if (profiles != null && profiles.Contains(ConnectionProfile.WiFi))
                    _internetConnectionStatus = NetworkConnectionStatuses.Wifi;
                else if (profiles != null && profiles.Contains(ConnectionProfile.Cellular))
                    _internetConnectionStatus = NetworkConnectionStatuses.Reachable;
                else
                    _internetConnectionStatus = NetworkConnectionStatuses.Wifi; 
            }
            else 
                _internetConnectionStatus = NetworkConnectionStatuses.Unreachable;
                
            _localWifiConnectionStatus = Connectivity.Current.ConnectionProfiles.Contains(ConnectionProfile.WiFi) 
                ? NetworkConnectionStatuses.Wifi 
                : NetworkConnectionStatuses.Unreachable;
                
            // Check remote reachability based on current access
            if (access == NetworkAccess.Internet)
            {
                // Full internet access gives Wifi or Reachable straight away, before any probe.
                _remoteHostStatus = GetBaseReachableStatus();
            }
            else if (access == NetworkAccess.ConstrainedInternet)
            {
                // Captive portal or limited connection - DO NOT mark as reachable immediately.
                // Set to Unreachable until a background ping confirms it.
                _remoteHostStatus = NetworkConnectionStatuses.Unreachable;
            }
            else
            {
                _remoteHostStatus = NetworkConnectionStatuses.Unreachable;
            }
            
            // Re-apply last ping result if we have one (prevents wiping ping status on every network change)
            if (_lastPingResult != CustomPingResults.Unknown)
            {
                // This can raise ChangeRemoteHostStatus from inside ProcessPingResult, measured
                // against the status just computed above.
                ProcessPingResult(_lastPingResult);
            }
            
            if (oldInternetStatus != _internetConnectionStatus)
                ChangeInternetStatus?.Invoke(this, new NetworkConnectionStatusesArgs(_internetConnectionStatus));
                
            // Compared against the status at entry, so a net change across the whole update is
            // reported here.
            if (oldRemoteStatus != _remoteHostStatus)
                ChangeRemoteHostStatus?.Invoke(this, new NetworkConnectionStatusesArgs(_remoteHostStatus));
        }

        private NetworkConnectionStatuses GetBaseReachableStatus()
        {
            // The current Wi-Fi profile decides between the Wifi and Reachable states, both here
            // and in GetPoorStatus.
            return Connectivity.Current.ConnectionProfiles.Contains(ConnectionProfile.WiFi) 
                ? NetworkConnectionStatuses.Wifi 
                : NetworkConnectionStatuses.Reachable;
        }

        private NetworkConnectionStatuses GetPoorStatus(NetworkConnectionStatuses baseStatus)
        {
            // Anything other than Wifi maps to ReachablePoor.
            return baseStatus == NetworkConnectionStatuses.Wifi 
                ? NetworkConnectionStatuses.WifiPoor 
                : NetworkConnectionStatuses.ReachablePoor;
        }
    }
}
