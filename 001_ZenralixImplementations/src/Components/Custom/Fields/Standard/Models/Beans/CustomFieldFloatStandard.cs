/*
 * Floating-point custom field that decodes its subtype from JSON and converts its optional min and
 * max bounds from text to nullable doubles.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;
using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

[DataContract]
public class CustomFieldFloatStandard : CustomFieldStandard, ICustomFieldFloat
{
public CustomFieldFloatStandard()
{
}

public CustomFieldFloatStandard(CustomFieldDto dto) : base(dto)
{
SubType = JsonConvert.DeserializeObject<CustomFieldFloatType>(dto.SubType);
MinValue = !string.IsNullOrEmpty(dto.MinValue) ? dto.MinValue.ToDouble() : (double?)null;
MaxValue = !string.IsNullOrEmpty(dto.MaxValue) ? dto.MaxValue.ToDouble() : (double?)null;
}

public CustomFieldFloatType SubType { get; set; }
public double? MinValue { get; set; }
public double? MaxValue { get; set; }
}
