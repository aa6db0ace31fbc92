/*
 * Log record shape with DataMember wire names for the id and for the nullable start and end dates,
 * which are held as strings.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Services.Log;

public interface ILogServiceData
{
    [DataMember(Name = "id")]
    int Id { get; set; }

    [DataMember(Name = "start_date")]
    string? StartDate { get; set; }

    [DataMember(Name = "end_date")]
    string? EndDate { get; set; }
}
