/*
 * Connection-check settings: an on/off switch plus integer values for ping size, request count,
 * TTL, response timeout, and data loss on bad and on offline connections.
 */
namespace Zenralix.Interfaces.Components.CommonComponents
{
    public interface IConnectionCheckingSettings
    {
        bool ConnectionChecking { get; set; }
        int PingSize { get; set; }
        int RequestsCount { get; set; }
        int Ttl { get; set; }
        int ResponseTimeout { get; set; }
        int BadConnectionDataLoss { get; set; }
        int OfflineConnectionDataLoss { get; set; }
    }
}
