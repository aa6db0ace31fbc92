/*
 * Adds a setter for CoReport data to the read-only report model.
 */
using Zenralix.Interfaces.Components.Custom.CoReports.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.CoReports.Models;

public interface ICoReportModel: ICoReportModelReadOnly
{
   void SetCoReport(CoReport data);
}
