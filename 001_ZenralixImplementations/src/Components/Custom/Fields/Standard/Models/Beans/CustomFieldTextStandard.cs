/*
 * Text custom field that copies its length limit and its barcode and signature settings from the
 * DTO on top of the shared field mapping.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;
using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

[DataContract]
public class CustomFieldTextStandard : CustomFieldStandard, ICustomFieldText
{
public CustomFieldTextStandard()
{
}

public CustomFieldTextStandard(CustomFieldDto dto) : base(dto)
{
// These are plain copies with no checks between them. The empty constructor leaves MaxLength at 0
// and both flags false.
MaxLength = dto.MaxLength;
IsBarcode = dto.IsBarcode;
IsSignature = dto.IsSignature;
SignatureHeader = dto.SignatureHeader;
SignatureText = dto.SignatureText;
}

public int MaxLength { get; set; }
public bool IsBarcode { get; set; }
public bool IsSignature { get; set; }
public string SignatureHeader { get; set; }
public string SignatureText { get; set; }
}
