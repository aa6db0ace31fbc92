/*
 * Side placement, left or right, serialized and described as the same lowercase word.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Presenters.ConnectorGraph.Beans
{
    public enum Position : byte
    {
        [EnumMember(Value = "left")]
        [Description("left")]
        Left,
        [EnumMember(Value = "right")]
        [Description("right")]
        Right
    }
}
