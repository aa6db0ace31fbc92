/*
 * Base for reference-type custom fields. It maps the target CO id, view id, display format,
 * qualifier and the two dependency id lists from the DTO. The setters are internal, so code
 * outside this assembly can't change these values after construction.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;
using System.Collections.Generic;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

public class CustomFieldReferenceBaseStandard : CustomFieldStandard, ICustomFieldReferenceBase
{
public int ReferenceCoId { get; internal set; }
public int ReferenceViewId { get; internal set; }
public string DisplayFormat { get; internal set; }
public string Qualifier { get; internal set; }
public IList<int> DependentFrom { get; internal set; }
public IList<int> DependentFields { get; internal set; }

public CustomFieldReferenceBaseStandard()
{
}

public CustomFieldReferenceBaseStandard(CustomFieldDto dto) : base(dto)
{
// Both dependency lists arrive as JSON arrays of integers and are deserialized. The other
// properties are copied directly.
DependentFrom = JsonConvert.DeserializeObject<IList<int>>(dto.DependentFrom);
DependentFields = JsonConvert.DeserializeObject<IList<int>>(dto.DependentFields);
ReferenceCoId = dto.ReferenceCoId;
ReferenceViewId = dto.ReferenceViewId;
DisplayFormat = dto.DisplayFormat;
Qualifier = dto.Qualifier;
}
}
