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
}
