/*
 * Date-time custom field that copies the DTO's OnlyDate flag on top of the shared field mapping.
 * The empty constructor leaves OnlyDate false.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;
using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

[DataContract]
public class CustomFieldDateTimeStandard : CustomFieldStandard, ICustomFieldDateTime
{
public CustomFieldDateTimeStandard()
{
}

public CustomFieldDateTimeStandard(CustomFieldDto dto) : base(dto)
{
OnlyDate = dto.OnlyDate;
}

public bool OnlyDate { get; set; }
}
