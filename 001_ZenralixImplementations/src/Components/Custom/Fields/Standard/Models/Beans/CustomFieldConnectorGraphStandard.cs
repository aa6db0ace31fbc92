/*
 * Connector-graph custom field that adds a subtype on top of the shared field mapping.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;
using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

[DataContract]
public class CustomFieldConnectorGraphStandard : CustomFieldStandard, ICustomFieldConnectorGraph
{
public CustomFieldConnectorGraphStandard()
{
}

public CustomFieldConnectorGraphStandard(CustomFieldDto dto) : base(dto)
{
// The subtype is stored as JSON text in the DTO and is deserialized into the enum. The empty
// constructor leaves it at the enum's zero value.
SubType = JsonConvert.DeserializeObject<CustomFieldConnectorGraphType>(dto.SubType);
}

public CustomFieldConnectorGraphType SubType { get; set; }
}
