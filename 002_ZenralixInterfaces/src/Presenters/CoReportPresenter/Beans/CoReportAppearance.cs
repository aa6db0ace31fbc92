/*
 * Data-contract shapes for a report's text appearance, holding alignment, text, x/y position and a
 * nested style. The style's font size can be read from either of two JSON keys.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Presenters.CoReportPresenter.Beans
{
	[DataContract]
	public class CoReportAppearance
	{
		[DataMember(Name = "align")]
		public string Align { get; set; }

		[DataMember(Name = "verticalAlign")]
		public string VerticalAlign { get; set; }

		[DataMember(Name = "text")]
		public string Text { get; set; }

		[DataMember(Name = "style")]
		public CoReportAppearanceStyle Style { get; set; }

		[DataMember(Name = "x")]
		public string X { get; set; }

		[DataMember(Name = "y")]
		public string Y { get; set; }
	}

    [DataContract]
    public class CoReportAppearanceStyle
    {
        [DataMember(Name = "fontSize")]
        private string _fontSize;
        
        [DataMember(Name = "font-size")]
        private string _sizeOfFont;

        [DataMember(Name = "color")]
        public string Color { get; set; }

        [DataMember(Name = "fontWeight")]
        public string FontWeight { get; set; }

        public string FontSize
        {
	        // The "fontSize" field wins when set. A payload carrying only "font-size": "12px"
	        // still returns "12px".
	        get => _fontSize ?? _sizeOfFont;
	        set
	        {
		        // Both fields are written, so serializing emits both keys with the same value.
		        _sizeOfFont = value;
		        _fontSize = value;
	        }
        }
    }
}
