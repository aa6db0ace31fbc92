/*
 * Adds the last database operation, serialized as last_db_operation, to custom field beans.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldBase {
	[DataMember( Name = "last_db_operation" )]
	LastDbOperation LastDbOperation { get; }
}
