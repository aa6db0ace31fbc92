/*
 * Builds an array-type custom field from a CustomFieldDto by decoding its subtype and its option
 * list from JSON strings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

[DataContract]
public class CustomFieldArrayStandard : CustomFieldStandard, ICustomFieldArray
{
public CustomFieldArrayStandard()
{
}

public CustomFieldArrayStandard(CustomFieldDto dto) : base(dto)
{
SubType = JsonConvert.DeserializeObject<CustomFieldArrayType>(dto.SubType);
// A subtype whose numeric value is 0 reads integer items, and any other value reads string items.
// Both lists are then cast to the shared CustomFieldArrayItem base.
if (SubType == 0)
Options = JsonConvert.DeserializeObject<IList<CustomFieldArrayItemIntegerStandard>>(dto.Options)
.Cast<CustomFieldArrayItem>()
.ToList();
else
Options = JsonConvert.DeserializeObject<IList<CustomFieldArrayItemStringStandard>>(dto.Options)
.Cast<CustomFieldArrayItem>()
.ToList();
Multiselect = dto.Multiselect;
}

public CustomFieldArrayType SubType { get; set; }
public IList<CustomFieldArrayItem> Options { get; set; }
public bool Multiselect { get; set; }
}
