/*
 * Describes a floating-point custom field: a subtype plus min and max bounds held as nullable
 * doubles, so either bound may be left unset.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldFloat : ICustomField, ICustomFieldSubject, ICustomFieldBase {
	[DataMember( Name = "sub_type" )]
	CustomFieldFloatType SubType { get; }
	
	[DataMember( Name = "min" )]
	double? MinValue { get; }

	[DataMember( Name = "max" )]
	double? MaxValue { get; }
}
