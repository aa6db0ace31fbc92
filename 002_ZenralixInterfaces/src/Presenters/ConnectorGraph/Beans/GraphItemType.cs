/*
 * Graph node kinds. Each value carries the same lowercase string in EnumMember, used for
 * serialization, and in Description.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Presenters.ConnectorGraph.Beans
{
    public enum GraphItemType : byte
    {
        [EnumMember(Value = "end")]
        [Description("end")]
        End,
        [EnumMember(Value = "mid")]
        [Description("mid")]
        Mid,
        [EnumMember(Value = "root")]
        [Description("root")]
        Root
    }
}
