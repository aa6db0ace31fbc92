/*
 * Data contract for an image in a report summary. It maps source, maximum width, alignment and x/y
 * position to lower-camel JSON keys, keeping every value as a string.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Presenters.CoReportPresenter.Beans
{
	[DataContract]
	public class CoReportImageAppearance
	{
		[DataMember(Name = "src")]
		public string Source { get; set; }

		[DataMember(Name = "maxWidth")]
		public string MaxWidth { get; set; }

		[DataMember(Name = "align")]
		public string Align { get; set; }

		[DataMember(Name = "verticalAlign")]
		public string VerticalAlign { get; set; }

		[DataMember(Name = "x")]
		public string X { get; set; }

		[DataMember(Name = "y")]
		public string Y { get; set; }
	}
}
