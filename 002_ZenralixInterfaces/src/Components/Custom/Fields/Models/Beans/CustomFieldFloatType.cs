namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// Values 0, 100 and 255 are spaced apart, not consecutive.
/// </summary>
public enum CustomFieldFloatType: byte
{
   Decimal = 0,

   Single = 100,

   Double = 255,

   // Other spellings from callers of other versions (validator ranges: Real +-99999999.99 as
   // Single, Integer the int range as Double, BigInteger the long range as Decimal; fallbacks
   // when no subtype is set are Double).
   Real = Single,
   Integer = Double,
   BigInteger = Decimal,
   Float = Double,
   FloatNumber = Double,
   NonNegative = Double,

   /// <summary>
   /// No known subtype; only other versions have it.
   /// </summary>
   Unknown = 1,
}
