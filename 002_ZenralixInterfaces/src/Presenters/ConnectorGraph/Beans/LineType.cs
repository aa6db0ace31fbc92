/*
 * Line styles for the connector graph. Each value's EnumMember and Description hold the same
 * lowercase string, so text-to-enum mapping works through either attribute.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Presenters.ConnectorGraph.Beans
{
    public enum LineType : byte
    {
        [EnumMember(Value = "solid")]
        [Description("solid")]
        Solid,
        [EnumMember(Value = "dotted")]
        [Description("dotted")]
        Dotted,
        [EnumMember(Value = "dashed")]
        [Description("dashed")]
        Dashed,
        /// <summary>
        /// The compound styles use one lowercase word with no separators: dotdash, longdash and
        /// twodash.
        /// </summary>
        [EnumMember(Value = "dotdash")]
        [Description("dotdash")]
        DotDash,
        [EnumMember(Value = "longdash")]
        [Description("longdash")]
        LongDash,
        [EnumMember(Value = "twodash")]
        [Description("twodash")]
        TwoDash
    }
}
