/*
 * Single-reference custom field that adds the DTO's RefSyncViewId to the reference mapping in
 * CustomFieldReferenceBaseStandard.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

public class CustomFieldReferenceStandard : CustomFieldReferenceBaseStandard, ICustomFieldReference
{
public int RefSyncViewId { get; internal set; }

public CustomFieldReferenceStandard()
{
}

public CustomFieldReferenceStandard(CustomFieldDto dto) : base(dto)
{
RefSyncViewId = dto.RefSyncViewId;
}
}
