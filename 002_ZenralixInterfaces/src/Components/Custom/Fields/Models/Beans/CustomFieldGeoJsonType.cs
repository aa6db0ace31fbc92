namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// Non-zero values are powers of two, so they can combine as flags.
/// </summary>
public enum CustomFieldGeoJsonType: byte
{
   [System.ComponentModel.Description("unknown")]
   Unknown = 0,

   [System.ComponentModel.Description("drawing")]
   Drawing = 1,

   [System.ComponentModel.Description("link")] Link = 2,

   [System.ComponentModel.Description("point")]
   Point = 4,

   [System.ComponentModel.Description("segment")]
   Segment = 8,

   // Other spellings from callers of other versions (GeoJsonBusinessLogic's association switch
   // names one case for each of the five types above).
   [System.ComponentModel.Description("unknown")]
   None = Unknown,

   [System.ComponentModel.Description("drawing")]
   Polygon = Drawing,

   [System.ComponentModel.Description("link")]
   Line = Link,

   [System.ComponentModel.Description("segment")]
   Table = Segment,

   /// <summary>
   /// Only other versions have it: a field whose objects cannot be edited or drawn.
   /// </summary>
   [System.ComponentModel.Description("rectangle")]
   Rectangle = 16,
}
