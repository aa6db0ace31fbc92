using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Custom.Views.Models.Beans
{
    /// <summary>
    /// Values are powers of two, so the view types can be combined as flags; the Description
    /// strings are the server names.
    /// </summary>
    public enum CustomViewType : byte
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
        Report = 0x20
    }
}
