/*
 * Integer custom field that decodes its subtype from JSON and converts its optional min and max
 * bounds from text to nullable longs.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;
using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

[DataContract]
public class CustomFieldIntegerStandard : CustomFieldStandard, ICustomFieldInteger
{
public CustomFieldIntegerStandard()
{
}

public CustomFieldIntegerStandard(CustomFieldDto dto) : base(dto)
{
SubType = JsonConvert.DeserializeObject<CustomFieldIntegerType>(dto.SubType);
// A null or empty bound becomes null, so no bound is stored. Any other text goes through the
// ToLong extension.
MinValue = !string.IsNullOrEmpty(dto.MinValue) ? dto.MinValue.ToLong() : (long?)null;
MaxValue = !string.IsNullOrEmpty(dto.MaxValue) ? dto.MaxValue.ToLong() : (long?)null;
}

public CustomFieldIntegerType SubType { get; set; }
public long? MinValue { get; set; }
public long? MaxValue { get; set; }
}
