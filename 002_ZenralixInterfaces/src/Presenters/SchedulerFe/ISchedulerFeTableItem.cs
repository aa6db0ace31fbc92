/*
 * Read-only row model for the event table: heading, site, duration, float drawing values, loading
 * and sending flags.
 */
namespace Zenralix.Interfaces.Presenters.SchedulerFe
{
    public interface ISchedulerFeTableItem
    {
        string Heading { get; }
        string SiteName { get; }
        float Degree { get; }
        float GreenFilled { get; }
        float RedFilled { get; }
        bool Loading { get; }
        string Duration { get; }
        bool IsSending { get; }
        bool IsStartEdit { get; }
        bool IsSent { get; }
    }
}
