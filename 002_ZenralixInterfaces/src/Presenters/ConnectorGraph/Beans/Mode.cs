/*
 * Graph mode, either cable or port, serialized and described as the same lowercase word.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Presenters.ConnectorGraph.Beans
{
    public enum Mode : byte
    {
        [EnumMember(Value = "cable")]
        [Description("cable")]
        Cable,
        [EnumMember(Value = "port")]
        [Description("port")]
        Port
    }
}
