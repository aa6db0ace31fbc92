/*
 * Byte-backed search-on-map modes whose Description strings give the names disabled, fields and
 * geo.
 */
using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Custom.Views.Models.Beans
{
    public enum SearchOnMapStates : byte {
        [Description("disabled")]
        Disabled = 0x00,

        [Description("fields")]
        Fields = 0x01,

        [Description("geo")]
        Geo = 0x02
    }
}
