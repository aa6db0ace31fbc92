/*
 * Holds the target of a reference: custom object id, view id and display format. Its Qualifier is
 * serialized under the key filter.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldReferenceData {
	[DataMember( Name = "co_id" )]
	int ReferenceCoId { get; }

	[DataMember( Name = "view_id" )]
	int ReferenceViewId { get; }
	
	[DataMember( Name = "display_format" )]
	string DisplayFormat { get; }

	[DataMember( Name = "filter" )]
	string Qualifier { get; }
}
