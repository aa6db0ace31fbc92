using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Custom.Views.Models.Beans
{
    /// <summary>
    /// Values are powers of two, so the view types can be combined as flags; the Description
    /// strings are the server names. The underlying type is ushort so that view types added after
    /// 0x20 still get a bit of their own.
    /// </summary>
    public enum CustomViewType : ushort
    {
        [Description("unknown")]
        Unknown = 0x00,
        
        [Description("client")]
        Client = 0x01,
        
        [Description("notification_panel")]
        Notification_Panel = 0x02,
        
        [Description("map")]
        Map = 0x04,
        
        [Description("map_co2")]
        MapCo2 = 0x08,
        
        [Description("calendar")]
        Calendar = 0x10,
        
        [Description("report")]
        Report = 0x20,

        // View types only older callers know; no server name in this version's parser.

        [Description("form")]
        Form = 0x40,

        [Description("html")]
        HTML = 0x80,

        /// <summary>
        /// Custom (script) page view.
        /// </summary>
        [Description("custom")]
        Custom = 0x100,

        [Description("main")]
        MAIN = 0x200,

        [Description("different")]
        Different = 0x400,

        // Spellings used by older callers. Each alias repeats its target's Description, so the
        // server name written for a value does not depend on which name the value prints as.

        [Description("unknown")]
        Undefined = Unknown,

        /// <summary>
        /// The client's record list / grid view.
        /// </summary>
        [Description("client")]
        CLIENT = Client,
        [Description("client")]
        TYPE_CLIENT = Client,
        [Description("client")]
        List = Client,
        [Description("client")]
        list = Client,
        [Description("client")]
        Grid = Client,
        [Description("client")]
        CoViewTypeGrid = Client,

        /// <summary>
        /// The map view opened through OpenMapView (also the location picker view).
        /// </summary>
        [Description("map")]
        MapView = Map,
        [Description("map")]
        CoViewTypeMap = Map,
        [Description("map")]
        TYPE_LOCATION = Map,

        /// <summary>
        /// The second map kind, opened through OpenMapCo2View (embedded_to model/record).
        /// </summary>
        [Description("map_co2")]
        Co2Map = MapCo2,
        [Description("map_co2")]
        CoViewTypeMapV2 = MapCo2,
        [Description("map_co2")]
        Dashboard = MapCo2,
        [Description("map_co2")]
        Workmap = MapCo2,
        [Description("map_co2")]
        InfoMap = MapCo2,

        [Description("calendar")]
        CoViewTypeCalendar = Calendar,

        [Description("report")]
        CoViewTypeReport = Report,

        [Description("html")]
        HTMLView = HTML,

        [Description("custom")]
        customPageView = Custom
    }
}
