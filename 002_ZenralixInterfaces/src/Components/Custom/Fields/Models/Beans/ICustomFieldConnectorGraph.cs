/*
 * A connector-graph field that adds its CustomFieldConnectorGraphType subtype under the key
 * sub_type.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldConnectorGraph: ICustomField
{
   [DataMember(Name = "sub_type")]
   CustomFieldConnectorGraphType SubType { get; }
}
