/*
 * Gathers what the reference field kinds share, adding Qualifier and the int lists DependentFrom
 * and DependentFields, which carry no DataMember name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldReferenceBase : ICustomFieldReferenceData, ICustomField, ICustomFieldSubject, ICustomFieldBase {
	[DataMember( Name = "qualifier" )]
	string Qualifier { get; }
	
	IList<int> DependentFrom { get; }
	
	IList<int> DependentFields { get; }
}
