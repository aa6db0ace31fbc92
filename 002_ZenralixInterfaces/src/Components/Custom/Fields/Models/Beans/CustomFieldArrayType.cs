namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// Element kind of an array field: int or string values.
/// </summary>
public enum CustomFieldArrayType: byte
{
   IntValue = 0,

   StringValue = 1,

   NumericValue = IntValue,

   // Other spellings from callers of other versions: each is matched against
   // CustomFieldArrayItemInteger (int ids) or CustomFieldArrayItemString (string ids) at its call site.
   Integer = IntValue,
   INTEGER = IntValue,
   Number = IntValue,
   Logical = IntValue,
   List = IntValue,

   String = StringValue,
   Names = StringValue,
   FLOAT = StringValue,

   // Only other versions have these (no parser or DTO produces them here).
   Ordered = 2,
   OneValue = 3,
}
