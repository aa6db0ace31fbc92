namespace Zenralix.Interfaces.Components.Custom.CoReports.Models.Beans;

/// <summary>
/// Values skip 3; Summary is 4.
/// </summary>
public enum CoReportType: byte
{
   Unknown = 0,

   Graph = 1,

   Table = 2,

   Summary = 4,
}
