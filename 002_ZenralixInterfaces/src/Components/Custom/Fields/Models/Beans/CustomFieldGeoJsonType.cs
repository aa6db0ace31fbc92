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
}
