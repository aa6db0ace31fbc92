/*
 * Data contract for a summary tooltip, holding display text and a URL under lowercase JSON keys.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Presenters.CoReportPresenter.Beans
{
	[DataContract]
	public class CoReportTooltip
	{
		[DataMember(Name = "text")]
		public string Text { get; set; }

		[DataMember(Name = "url")]
		public string Url { get; set; }
	}
}
