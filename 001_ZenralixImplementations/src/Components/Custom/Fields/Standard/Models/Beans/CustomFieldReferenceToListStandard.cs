/*
 * Reference-to-list custom field that adds the DTO's ViewName to the reference mapping in
 * CustomFieldReferenceBaseStandard.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

public class CustomFieldReferenceToListStandard : CustomFieldReferenceBaseStandard, ICustomFieldReferenceToList
{
public string ViewName { get; internal set; }

public CustomFieldReferenceToListStandard()
{
}

public CustomFieldReferenceToListStandard(CustomFieldDto dto) : base(dto)
{
ViewName = dto.ViewName;
}
}
