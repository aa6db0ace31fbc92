/*
 * Controller for CoReports keyed by alias: it stores a report, reads one back and runs a sync that
 * returns a ResourceOperationResult.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.Custom.CoReports.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;

namespace Zenralix.Interfaces.Components.Custom.CoReports.Controllers;

public interface ICoReportController: IControllerEventHandler
{
   void SetCoReport(CoReport data);

   CoReport GetCoReport(string alias);

   ResourceOperationResult SyncCoReportSync(string alias);
}
