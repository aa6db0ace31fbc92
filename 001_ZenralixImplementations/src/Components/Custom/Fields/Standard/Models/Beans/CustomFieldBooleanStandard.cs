/*
 * Boolean custom field that adds a display type on top of the shared field mapping.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;
using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

[DataContract]
public class CustomFieldBooleanStandard : CustomFieldStandard, ICustomFieldBoolean
{
public CustomFieldBooleanStandard()
{
}

public CustomFieldBooleanStandard(CustomFieldDto dto) : base(dto)
{
// DisplayType arrives as a JSON string in the DTO, so it is deserialized rather than copied. The
// empty constructor leaves it at the enum's zero value.
DisplayType = JsonConvert.DeserializeObject<CustomFieldBooleanType>(dto.DisplayType);
}

public CustomFieldBooleanType DisplayType { get; set; }
}
