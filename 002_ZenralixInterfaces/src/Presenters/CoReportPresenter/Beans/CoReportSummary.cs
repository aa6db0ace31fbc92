/*
 * Data contract for a report's summary block: title, value and text appearances, an image, a
 * tooltip, display options and an aggregation type string. CoReportEntity holds one as Summary.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Presenters.CoReportPresenter.Beans
{
	[DataContract]
	public class CoReportSummary
	{
		/// <summary>
		/// Title, Value and Text share CoReportAppearance, so each has its own alignment, position
		/// and style.
		/// </summary>
		[DataMember(Name = "title")]
		public CoReportAppearance Title { get; set; }

		[DataMember(Name = "image")]
		public CoReportImageAppearance Image { get; set; }

		[DataMember(Name = "value")]
		public CoReportAppearance Value { get; set; }

		[DataMember(Name = "text")]
		public CoReportAppearance Text { get; set; }

		[DataMember(Name = "tooltip")]
		public CoReportTooltip Tooltip { get; set; }

		[DataMember(Name = "options")]
		public CoReportOptions Options { get; set; }

		[DataMember(Name = "aggregation_type")]
		public string AggregationType { get; set; }
	}
}
