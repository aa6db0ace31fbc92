/*
 * Custom field that points at several reference targets. The list of targets is decoded from the
 * DTO's JSON References text into CustomFieldReferenceDataStandard items.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;
using System.Collections.Generic;
using System.Linq;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

public class CustomFieldGlobalReferenceStandard : CustomFieldStandard, ICustomFieldGlobalReference
{
public IList<ICustomFieldReferenceData> References { get; internal set; }

public CustomFieldGlobalReferenceStandard()
{
}

public CustomFieldGlobalReferenceStandard(CustomFieldDto dto) : base(dto)
{
// A missing References string is treated as an empty JSON array.
DeserializeReferences(dto.References ?? "[]");
}

private void DeserializeReferences(string json)
{
// Malformed JSON gives an empty list instead of failing construction. Only JsonException is
// caught.
try
{
References = JsonConvert.DeserializeObject<IList<CustomFieldReferenceDataStandard>>(json)
.Cast<ICustomFieldReferenceData>().ToList();
}
catch (JsonException)
{
References = new List<ICustomFieldReferenceData>();
}
}
}
