/*
 * Data contract for report-level display options under the listed JSON keys. Size, background and
 * grid flag are strings, while ShowHighStoock is the only typed value.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Presenters.CoReportPresenter.Beans
{
    [DataContract]
    public class CoReportOptions
    {
        [DataMember(Name = "backgroundColor")]
        public string BackgroundColor { get; set; }

        [DataMember(Name = "width")]
        public string Width { get; set; }

        [DataMember(Name = "height")]
        public string Height { get; set; }

        [DataMember(Name = "show_grid")]
        public string ShowGrid { get; set; }

        /// <summary>
        /// Nullable, so an unset value stays distinct from an explicit false.
        /// </summary>
        [DataMember(Name = "show_high_stoock")]
        public bool? ShowHighStoock { get; set; }
    }
}
