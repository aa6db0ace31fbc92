/*
 * File custom field that copies the DTO's AutoDeleteFile flag on top of the shared field mapping.
 * The empty constructor leaves it false.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;
using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

[DataContract]
public class CustomFieldFileStandard : CustomFieldStandard, ICustomFieldFile
{
public CustomFieldFileStandard()
{
}

public CustomFieldFileStandard(CustomFieldDto dto) : base(dto)
{
AutoDeleteFile = dto.AutoDeleteFile;
}

public bool AutoDeleteFile { get; set; }
}
