/*
 * Describes a custom field that refers to several targets, each an ICustomFieldReferenceData entry
 * in References.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldGlobalReference : ICustomField, ICustomFieldSubject, ICustomFieldBase {
	[DataMember( Name = "references" )]
	IList<ICustomFieldReferenceData> References { get; }
}
