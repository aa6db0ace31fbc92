namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// Values 0, 100 and 255 are spaced apart, not consecutive.
/// </summary>
public enum CustomFieldFloatType: byte
{
   Decimal = 0,

   Single = 100,

   Double = 255,
}
