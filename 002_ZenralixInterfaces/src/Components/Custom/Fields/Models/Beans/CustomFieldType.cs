/*
 * Int enum of custom field kinds. Codes 0 to 28 have no gaps, None is -1, and 101 to 131 hold
 * kinds only other versions have. Many members are aliases: each takes its target's number and
 * repeats its Description, so a stored int reads back equal under every name; (CustomFieldType)8
 * equals ReferenceToList, Rtl and Grid alike. Enum.Parse accepts any of these names and returns
 * the shared number.
 */
namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// Backed by int rather than byte because None is -1, which a byte cannot hold; changing the base
/// type would break that member.
/// </summary>
public enum CustomFieldType: int
{
   /// <summary>
   /// Code 0 is also default(CustomFieldType), so a field left unset reads as Autonumber, not None.
   /// </summary>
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

   /// <summary>
   /// Reference (7) goes by seven names: Instance, REFERENCE, FieldTypeReference, Record,
   /// CustomInstance and Catalog all share it.
   /// </summary>
   [System.ComponentModel.Description("Reference")]
   Reference = 7,

   /// <summary>
   /// ReferenceToList (8) has the most aliases, Collection plus sixteen listed below; parsing any
   /// of them, such as Grid, Set or Colors, gives 8.
   /// </summary>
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

   /// <summary>
   /// Blank is the last server code, 28. An int from 29 to 100 casts without error but names no
   /// member, so ToString prints the number and IsDefined returns false.
   /// </summary>
   [System.ComponentModel.Description("Blank")]
   Blank = 28,

   /// <summary>
   /// No field: the type of an empty cell.
   /// </summary>
   [System.ComponentModel.Description("None")]
   None = -1,

   /// <summary>
   /// Aliases carry their target's Description, so GetDescription gives the same text (the
   /// map_dyn_params type column, JS getType) whichever name ToString picks.
   /// </summary>
   [System.ComponentModel.Description("Reference")]
   Instance = Reference,

   /// <summary>
   /// A switch can hold only one case label per number, so case Collection next to case
   /// ReferenceToList is a duplicate and does not compile.
   /// </summary>
   [System.ComponentModel.Description("ReferenceToList")]
   Collection = ReferenceToList,

   // Other spellings of the types above, used by callers from other versions.
   [System.ComponentModel.Description("Text")] TEXT = Text,

   /// <summary>
   /// BOOLEAN and Boolean are distinct identifiers, and a case-insensitive Enum.Parse of "boolean"
   /// gives 2 whichever one matches. Bool, Logic and CHECKBOX also give 2.
   /// </summary>
   [System.ComponentModel.Description("Boolean")] BOOLEAN = Boolean,
   [System.ComponentModel.Description("Boolean")] Bool = Boolean,
   [System.ComponentModel.Description("Boolean")] Logic = Boolean,
   [System.ComponentModel.Description("Boolean")] CHECKBOX = Boolean,

   [System.ComponentModel.Description("DateTime")] Datetime = DateTime,
   /// <summary>
   /// Date and Time alias the combined DateTime kind (3); a date-only field is told apart by
   /// ICustomFieldDateTime.OnlyDate, not by its type.
   /// </summary>
   [System.ComponentModel.Description("DateTime")] Date = DateTime,
   [System.ComponentModel.Description("DateTime")] DateAndTime = DateTime,
   [System.ComponentModel.Description("DateTime")] DataTime = DateTime,
   [System.ComponentModel.Description("DateTime")] Time = DateTime,

   [System.ComponentModel.Description("Float")] FLOAT = Float,
   /// <summary>
   /// Double and Decimal fold into Float (4); precision travels separately, as the
   /// CustomFieldFloatType argument of CheckFloatValue.
   /// </summary>
   [System.ComponentModel.Description("Float")] Double = Float,
   [System.ComponentModel.Description("Float")] Decimal = Float,

   [System.ComponentModel.Description("Integer")] INTEGER = Integer,
   [System.ComponentModel.Description("Integer")] Int = Integer,
   /// <summary>
   /// Number is Integer (5), while Numeric further down is ReferenceToList (8), so the two names
   /// are not interchangeable.
   /// </summary>
   [System.ComponentModel.Description("Integer")] Number = Integer,

   /// <summary>
   /// Options and Select, like Array, ARRAY and List near the end, all resolve to Enum (6).
   /// </summary>
   [System.ComponentModel.Description("Enum")] Options = Enum,
   [System.ComponentModel.Description("Enum")] Select = Enum,

   [System.ComponentModel.Description("Reference")] REFERENCE = Reference,
   [System.ComponentModel.Description("Reference")] FieldTypeReference = Reference,
   [System.ComponentModel.Description("Reference")] Record = Reference,
   [System.ComponentModel.Description("Reference")] CustomInstance = Reference,
   [System.ComponentModel.Description("Reference")] Catalog = Reference,

   [System.ComponentModel.Description("ReferenceToList")] REFTOLIST = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] Rtl = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] ReferenceList = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] References = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] FieldTypeReferenceToList = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] RecordList = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] Relation = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] CustomMultitype = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] Chain = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] Set = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] StringCollection = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] Grid = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] ListOfInt = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] Autocomplete = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] Numeric = ReferenceToList,
   [System.ComponentModel.Description("ReferenceToList")] Colors = ReferenceToList,

   /// <summary>
   /// Attachment, Attachments and CustomReference all resolve to File (10); despite its name,
   /// CustomReference is not Reference (7).
   /// </summary>
   [System.ComponentModel.Description("File")] Attachment = File,
   [System.ComponentModel.Description("File")] Attachments = File,
   [System.ComponentModel.Description("File")] CustomReference = File,

   /// <summary>
   /// Id resolves to PrimaryKey (11), not to any integer kind.
   /// </summary>
   [System.ComponentModel.Description("PrimaryKey")] Id = PrimaryKey,

   /// <summary>
   /// Geo and Shape resolve to GeoJson (12), not to GeoPoint or the other Geo kinds from 16 to 19.
   /// </summary>
   [System.ComponentModel.Description("GeoJson")] Geo = GeoJson,
   [System.ComponentModel.Description("GeoJson")] Shape = GeoJson,

   [System.ComponentModel.Description("FormattedText")] RichText = FormattedText,

   /// <summary>
   /// FieldTypeGlobalReference is GlobalReference (20), which is separate from Reference (7).
   /// </summary>
   [System.ComponentModel.Description("GlobalReference")] FieldTypeGlobalReference = GlobalReference,

   [System.ComponentModel.Description("FaIcon")] Icon = FaIcon,

   /// <summary>
   /// Unknown, Undefined and Invalid share -1 with None, so a test against None also matches values
   /// parsed from these names.
   /// </summary>
   [System.ComponentModel.Description("None")] Unknown = None,
   [System.ComponentModel.Description("None")] Undefined = None,
   [System.ComponentModel.Description("None")] Invalid = None,

   // Array is the options field as the 001 field layer names it (parser "enum",
   // CustomFieldArrayStandard); the presenters name the same field Enum/Options.
   [System.ComponentModel.Description("Enum")] Array = Enum,
   [System.ComponentModel.Description("Enum")] ARRAY = Enum,
   [System.ComponentModel.Description("Enum")] List = Enum,

   // Types only other versions have, with local codes from 100 up, clear of the server's 0-28.
   [System.ComponentModel.Description("Language")] Language = 101,
   /// <summary>
   /// From Language on, each name has its own value, rising by one from 101 to Money at 131, and
   /// 100 is unused.
   /// </summary>
   [System.ComponentModel.Description("Email")] Email = 102,
   [System.ComponentModel.Description("Password")] Password = 103,
   [System.ComponentModel.Description("CustomObject")] CustomObject = 104,
   [System.ComponentModel.Description("LargeText")] LargeText = 105,
   [System.ComponentModel.Description("Markdown")] Markdown = 106,
   [System.ComponentModel.Description("Url")] Url = 107,
   [System.ComponentModel.Description("Code")] Code = 108,
   [System.ComponentModel.Description("ColoredText")] ColoredText = 109,
   [System.ComponentModel.Description("Memo")] Memo = 110,
   [System.ComponentModel.Description("DateTimeWithinTimezone")] DateTimeWithinTimezone = 111,
   [System.ComponentModel.Description("Ownership")] Ownership = 112,
   [System.ComponentModel.Description("DateTimeIana")] DateTimeIana = 113,
   [System.ComponentModel.Description("DateWithinTimezone")] DateWithinTimezone = 114,
   [System.ComponentModel.Description("ButtonForm")] ButtonForm = 115,
   [System.ComponentModel.Description("Linkcount")] Linkcount = 116,
   [System.ComponentModel.Description("ForeignKey")] ForeignKey = 117,
   [System.ComponentModel.Description("Formula")] Formula = 118,
   [System.ComponentModel.Description("Link")] Link = 119,
   [System.ComponentModel.Description("DateTimeNative")] DateTimeNative = 120,
   [System.ComponentModel.Description("ExtendedFloat")] ExtendedFloat = 121,
   [System.ComponentModel.Description("Adress")] Adress = 122,
   [System.ComponentModel.Description("DataFromTable")] DataFromTable = 123,
   [System.ComponentModel.Description("ButtonAdd")] ButtonAdd = 124,
   [System.ComponentModel.Description("LinkedInstance")] LinkedInstance = 125,
   [System.ComponentModel.Description("ParentLinkedInstance")] ParentLinkedInstance = 126,
   [System.ComponentModel.Description("RelatedInstance")] RelatedInstance = 127,
   [System.ComponentModel.Description("IntegrationInstance")] IntegrationInstance = 128,
   [System.ComponentModel.Description("SmartDocument")] SmartDocument = 129,
   [System.ComponentModel.Description("Group")] Group = 130,
   /// <summary>
   /// Money is the highest defined number, so any stored int above 131 casts to an unnamed value.
   /// </summary>
   [System.ComponentModel.Description("Money")] Money = 131,
}
