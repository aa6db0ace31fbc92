namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// Field type codes 0 to 28; Description texts give each type's name.
/// </summary>
public enum CustomFieldType: int
{
   [System.ComponentModel.Description("Autonumber")]
   Autonumber = 0,

   [System.ComponentModel.Description("Text")] Text = 1,

   [System.ComponentModel.Description("Boolean")]
   Boolean = 2,

   [System.ComponentModel.Description("DateTime")]
   DateTime = 3,

   [System.ComponentModel.Description("Float")]
   Float = 4,

   [System.ComponentModel.Description("Integer")]
   Integer = 5,

   [System.ComponentModel.Description("Enum")] Enum = 6,

   [System.ComponentModel.Description("Reference")]
   Reference = 7,

   [System.ComponentModel.Description("ReferenceToList")]
   ReferenceToList = 8,

   [System.ComponentModel.Description("Journal")]
   Journal = 9,

   [System.ComponentModel.Description("File")] File = 10,

   [System.ComponentModel.Description("PrimaryKey")]
   PrimaryKey = 11,

   [System.ComponentModel.Description("GeoJson")]
   GeoJson = 12,

   [System.ComponentModel.Description("Signature")]
   Signature = 13,

   [System.ComponentModel.Description("FormattedText")]
   FormattedText = 14,

   [System.ComponentModel.Description("ConnectorGraph")]
   ConnectorGraph = 15,

   [System.ComponentModel.Description("GeoPoint")]
   GeoPoint = 16,

   [System.ComponentModel.Description("GeoLineString")]
   GeoLineString = 17,

   [System.ComponentModel.Description("GeoPolygon")]
   GeoPolygon = 18,

   [System.ComponentModel.Description("GeoGeometry")]
   GeoGeometry = 19,

   [System.ComponentModel.Description("GlobalReference")]
   GlobalReference = 20,

   [System.ComponentModel.Description("FaIcon")]
   FaIcon = 21,

   [System.ComponentModel.Description("Color")]
   Color = 22,

   [System.ComponentModel.Description("String")]
   String = 23,

   [System.ComponentModel.Description("DataTemplate")]
   DataTemplate = 24,

   [System.ComponentModel.Description("DataVisual")]
   DataVisual = 25,

   [System.ComponentModel.Description("Condition")]
   Condition = 26,

   [System.ComponentModel.Description("Error")]
   Error = 27,

   [System.ComponentModel.Description("Blank")]
   Blank = 28,

   /// <summary>
   /// No field: the type of an empty cell.
   /// </summary>
   [System.ComponentModel.Description("None")]
   None = -1,

   Instance = Reference,

   Collection = ReferenceToList,
}
