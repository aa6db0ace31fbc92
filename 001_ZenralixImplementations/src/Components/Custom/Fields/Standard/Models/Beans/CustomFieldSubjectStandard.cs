/*
 * Sits between the Id-only base and CustomFieldStandard. It adds the name, the initial, default
 * and initial default values, the hint and the article id, all of which CustomFieldStandard fills
 * from the DTO.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

[DataContract]
public class CustomFieldSubjectStandard : CustomFieldBaseStandard, ICustomFieldSubject
{
public string Name { get; set; }
public string InitialValue { get; set; }
public string DefaultValue { get; set; }
public string InitialDefaultValue { get; set; }
public string Hint { get; set; }
public int ArticleId { get; set; }

public CustomFieldSubjectStandard()
{
}
}
