/*
 * Adds the members a field shows to the user: its name, initial and default values, hint and
 * article id. Values are kept as strings whatever the implementing field's type.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldSubject : ICustomFieldBase {
	[DataMember( Name = "name" )]
	string Name { get; }

	[DataMember( Name = "initial_value" )]
	string InitialValue { get; }
	
	[DataMember( Name = "default" )]
	string DefaultValue { get; }
	
	[DataMember( Name = "initial_default" )]
	string InitialDefaultValue { get; }
	
	[DataMember( Name = "hint" )]
	string Hint { get; }

	[DataMember( Name = "article_id" )]
	int ArticleId { get; }
}
