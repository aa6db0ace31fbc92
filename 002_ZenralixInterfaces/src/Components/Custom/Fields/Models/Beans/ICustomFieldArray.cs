/*
 * A field whose values come from a list of CustomFieldArrayItem options, with a subtype and a flag
 * for picking several.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldArray: ICustomField
{
   [DataMember(Name = "sub_type")]
   CustomFieldArrayType SubType { get; }

   [DataMember(Name = "options")]
   IList<CustomFieldArrayItem> Options { get; }

   [DataMember(Name = "multiselect")]
   bool Multiselect { get; }
}
