/*
 * Byte enum of icons a custom action can show. Each Description holds the icon key in lowercase,
 * with an underscore between words, for example map_pin for MapPin and map_route for MapRoute.
 */
namespace Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;

public enum CustomActionIcon: byte
{
   /// <summary>
   /// Code 0 is the enum default, so an action with no icon set reads as None; Default below names
   /// the same value.
   /// </summary>
   [System.ComponentModel.Description("")] None = 0,

   [System.ComponentModel.Description("pencil")] Pencil = 1,

   [System.ComponentModel.Description("check")] Check = 2,

   [System.ComponentModel.Description("close")] Close = 3,

   [System.ComponentModel.Description("file")] File = 4,

   [System.ComponentModel.Description("filter")] Filter = 5,

   [System.ComponentModel.Description("link")] Link = 6,

   [System.ComponentModel.Description("map_pin")] MapPin = 7,

   [System.ComponentModel.Description("map_route")] MapRoute = 8,

   [System.ComponentModel.Description("create")] Create = 9,

   [System.ComponentModel.Description("send")] Send = 10,

   [System.ComponentModel.Description("timer")] Timer = 11,

   [System.ComponentModel.Description("repair")] Repair = 12,

   [System.ComponentModel.Description("sync")] Sync = 13,

   [System.ComponentModel.Description("next")] Next = 14,

   [System.ComponentModel.Description("back")] Back = 15,

   [System.ComponentModel.Description("user")] User = 16,

   [System.ComponentModel.Description("save")] Save = 17,

   [System.ComponentModel.Description("form")] Form = 18,

   [System.ComponentModel.Description("alarm")] Alarm = 19,

   [System.ComponentModel.Description("inventory")] Inventory = 20,

   [System.ComponentModel.Description("delete")] Delete = 21,

   [System.ComponentModel.Description("settings")] Settings = 22,

   [System.ComponentModel.Description("attachment")] Attachment = 23,

   /// <summary>
   /// Tag is the highest code, 24, and codes 1 to 24 have no gaps, so a stored byte of 25 or more
   /// casts to an unnamed value.
   /// </summary>
   [System.ComponentModel.Description("tag")] Tag = 24,

   /// <summary>
   /// Older spelling of None (no icon); same empty Description.
   /// </summary>
   [System.ComponentModel.Description("")] Default = None,
}
