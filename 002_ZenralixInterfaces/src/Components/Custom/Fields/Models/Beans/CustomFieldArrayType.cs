namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// Element kind of an array field: int or string values.
/// </summary>
public enum CustomFieldArrayType: byte
{
   IntValue = 0,

   StringValue = 1,

   NumericValue = IntValue,
}
