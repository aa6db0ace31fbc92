/*
 * Runs a complete network diagnosis, in a plain form and in a Sync form, and exposes the results:
 * average ping time, network speed and connection status. It also declares a ping completion event
 * and an update interval.
 */
using System;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Services.NetworkDiagnostics.Beans;

namespace Zenralix.Interfaces.Components.Services.NetworkDiagnostics;

public interface INetworkDiagnosticService
{
    event EventHandler<PingReplyArgs>? CompletePingEvent;

    long AveragePingTime { get; }
    double NetworkSpeed { get; }
    NetworkConnectionStatuses NetworkConnectionStatus { get; }
    int NetworkStatusServiceUpdateTime { get; }

    void PerformCompleteDiagnosis();
    void PerformCompleteDiagnosisSync();
}
