/*
 * Read access to the report model: fetch a CoReport by its alias.
 */
using Zenralix.Interfaces.Components.Custom.CoReports.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.CoReports.Models;

public interface ICoReportModelReadOnly
{
   CoReport GetCoReport(string alias);
}
