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

   // Other spellings from callers of other versions: the report presenter renders Html through
   // the Highcharts wrapper (graph), Plain as raw data (table) and Custom as gauges or a summary.
   Html = Graph,

   Plain = Table,

   Custom = Summary,
}
