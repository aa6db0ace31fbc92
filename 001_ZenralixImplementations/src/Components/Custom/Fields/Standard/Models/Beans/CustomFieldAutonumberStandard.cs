/*
 * Autonumber custom field that adds nothing of its own. The DTO constructor only runs the shared
 * CustomFieldStandard mapping, and the empty constructor leaves every property at its default.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;
using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

[DataContract]
public class CustomFieldAutonumberStandard : CustomFieldStandard, ICustomFieldAutonumber
{
public CustomFieldAutonumberStandard()
{
}

public CustomFieldAutonumberStandard(CustomFieldDto dto) : base(dto)
{
}
}
