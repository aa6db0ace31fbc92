/*
 * Groups one report's type, title appearance, raw data strings, summary block and alert message;
 * CoReportEntityArgs carries it as one value.
 */
using Zenralix.Interfaces.Components.Custom.CoReports.Models.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.CoReportPresenter.Beans
{
	public class CoReportEntity
	{
		public CoReportType Type { get; set; }

		public CoReportAppearance Title { get; set; }

		public IList<string> Data { get; set; }

		public CoReportSummary Summary { get; set; }

		public string AlertMessage { get; set; }
	}
}
