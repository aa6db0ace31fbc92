/*
 * A boolean field that adds how it is shown, under the key show_as.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldBoolean: ICustomField
{
   [DataMember(Name = "show_as")]
   CustomFieldBooleanType DisplayType { get; }
}
