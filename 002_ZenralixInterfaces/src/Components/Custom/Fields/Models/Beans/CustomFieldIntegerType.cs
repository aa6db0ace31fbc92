namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// Integer subtype ordered by size, byte up to big int.
/// </summary>
public enum CustomFieldIntegerType: byte
{
   Byte = 0,
   Short = 1,
   Long = 2,
   BigInt = 3,

   /// <summary>
   /// 32-bit integer: the parser's default subtype (neither "byte", "short" nor "long").
   /// </summary>
   Integer = 4,

   // Other spellings from callers of other versions.
   SmallInteger = Short,
   Int16 = Short,
   Int32 = Integer,
   Int64 = Long,
   BigInteger = BigInt,
   TypeString = Integer,
   Positive = Integer,
}
