/*
 * Describes an integer custom field: a subtype plus min and max bounds held as nullable longs, so
 * either may be unset.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldInteger : ICustomField, ICustomFieldSubject, ICustomFieldBase {
	[DataMember( Name = "sub_type" )]
	CustomFieldIntegerType SubType { get; }
	
	[DataMember( Name = "min" )]
	long? MinValue { get; }

	[DataMember( Name = "max" )]
	long? MaxValue { get; }
}
