/*
 * Describes a file custom field: the shared field members plus an auto_delete_file flag.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldFile : ICustomField, ICustomFieldSubject, ICustomFieldBase {
	[DataMember( Name = "auto_delete_file" )]
	bool AutoDeleteFile { get; }
}
