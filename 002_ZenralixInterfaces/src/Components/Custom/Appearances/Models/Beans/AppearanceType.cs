/*
 * Byte enum of view kinds for a custom appearance. Each Description is the lowercase key, such as
 * geojson or calendar_co2.
 */
namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;

public enum AppearanceType: byte
{
   [System.ComponentModel.Description("unknown")] Unknown = 0,

   [System.ComponentModel.Description("map")] Map = 1,

   [System.ComponentModel.Description("geojson")]
   GeoJson = 2,

   [System.ComponentModel.Description("grid")] Grid = 3,

   [System.ComponentModel.Description("calendar")]
   Calendar = 4,

   [System.ComponentModel.Description("calendar_co2")]
   CalendarCo2 = 5,
}
