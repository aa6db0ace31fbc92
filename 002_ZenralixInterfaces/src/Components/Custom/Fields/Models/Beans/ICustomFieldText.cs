/*
 * Describes a text custom field with a maximum length and flags marking it as a barcode or a
 * signature. The signature header and text are strings held alongside those flags.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldText : ICustomField, ICustomFieldSubject, ICustomFieldBase {
	[DataMember( Name = "max_length" )]
	int MaxLength { get; }
	
	[DataMember( Name = "barcode" )]
	bool IsBarcode { get; }
	
	[DataMember( Name = "signature" )]
	bool IsSignature { get; }
	
	[DataMember( Name = "signature_header" )]
	string SignatureHeader { get; }
	
	[DataMember( Name = "signature_text" )]
	string SignatureText { get; }
}
