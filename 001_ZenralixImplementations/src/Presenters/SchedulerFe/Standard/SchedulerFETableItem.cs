/*
 * A mutable row for the scheduler table, filled by SchedulerFePresenter with an event's name,
 * site, time range, fill ratios and state flags.
 */
using Zenralix.Interfaces.Presenters.SchedulerFe;
 
// ReSharper disable CheckNamespace
 
namespace Zenralix.Implementations.Presenters.SchedulerFe.Standard;
 
public class SchedulerFETableItem : ISchedulerFeTableItem
{
    public SchedulerFETableItem()
    {
    }
    
    public SchedulerFETableItem(string heading)
    {
        Heading = heading;
    }
    
    /// <summary>
    /// The parameterless constructor leaves Heading null until it is assigned.
    /// </summary>
    public string Heading { get; set; } = null!;
    public string? SiteName { get; set; }
    public float Degree { get; set; }
    public float GreenFilled { get; set; }
    public float RedFilled { get; set; }
    public bool Loading { get; set; }
    public string? Duration { get; set; }
    public bool IsSending { get; set; }
    public bool IsStartEdit { get; set; }
    public bool IsSent { get; set; }
}
