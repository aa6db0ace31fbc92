/*
 * Signature custom field with no properties of its own. Its DTO constructor only runs the shared
 * field mapping.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

public class CustomFieldSignatureStandard : CustomFieldStandard, ICustomFieldSignature
{
public CustomFieldSignatureStandard()
{
}

public CustomFieldSignatureStandard(CustomFieldDto dto) : base(dto)
{
}
}
