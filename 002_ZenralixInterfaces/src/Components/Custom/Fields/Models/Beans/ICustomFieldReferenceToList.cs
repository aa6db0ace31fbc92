/*
 * Describes a reference-to-list field, adding the view name serialized as view_name.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldReferenceToList : ICustomFieldReferenceBase, ICustomFieldReferenceData {
	[DataMember( Name = "view_name" )]
	string ViewName { get; }
}
