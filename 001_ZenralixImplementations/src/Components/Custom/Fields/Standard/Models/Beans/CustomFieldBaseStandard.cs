/*
 * Root of the custom field bean hierarchy. It holds only the integer Id, which CustomFieldStandard
 * fills from the DTO.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

[DataContract]
public class CustomFieldBaseStandard : ICustomFieldBase
{
public int Id { get; set; }

public CustomFieldBaseStandard()
{
}
}
