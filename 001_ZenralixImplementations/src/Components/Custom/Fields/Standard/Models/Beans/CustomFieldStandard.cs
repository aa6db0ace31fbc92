/*
 * Shared custom field bean that every typed field in these files builds on through base(dto). It
 * fills the inherited Id and descriptive values together with its own scripts, flags, options and
 * action ids from a CustomFieldDto.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans;

[DataContract]
public class CustomFieldStandard : CustomFieldSubjectStandard, ICustomField
{
public CustomFieldStandard()
{
}

/// <summary>
/// Most columns are copied as they are. FieldType and ActionIds are stored as JSON text in the DTO,
/// so they are deserialized instead. A string that isn't valid JSON makes Newtonsoft throw here.
/// </summary>
public CustomFieldStandard(CustomFieldDto dto)
{
Id = dto.Id;
Alias = dto.Alias;
DefaultValueScript = dto.DefaultValueScript;
HiddenScript = dto.HiddenScript;
Hide = dto.Hide;
Lock = dto.Lock;
Mandatory = dto.Mandatory;
ReadOnlyScript = dto.ReadOnlyScript;
RequiredScript = dto.RequiredScript;
CellEditScript = dto.CellEditScript;
// FieldType becomes the enum value that the JSON text holds.
FieldType = JsonConvert.DeserializeObject<CustomFieldType>(dto.FieldType);
DefaultValue = dto.DefaultValue;
InitialDefaultValue = dto.InitialDefaultValue;
InitialValue = dto.InitialValue;
Name = dto.Name;
Hint = dto.Hint;
ArticleId = dto.ArticleId;
IsAudit = dto.IsAudit;
IsComment = dto.IsComment;
IsPhoto = dto.IsPhoto;
IsVideo = dto.IsVideo;
IsSystem = dto.IsSystem;
FieldOptions = dto.FieldOptions;
AutoDeletePhoto = dto.AutoDeletePhoto;
// ActionIds is expected to be a JSON array of integers.
ActionIds = JsonConvert.DeserializeObject<IList<int>>(dto.ActionIds);
}

public string Alias { get; set; }
public CustomFieldType FieldType { get; set; }
public string RequiredScript { get; set; }
public string ReadOnlyScript { get; set; }
public string HiddenScript { get; set; }
public string DefaultValueScript { get; set; }
public string CellEditScript { get; set; }
public bool Mandatory { get; set; }
public bool Lock { get; set; }
public bool Hide { get; set; }
public bool IsAudit { get; set; }
public bool IsComment { get; set; }
public bool IsPhoto { get; set; }
public bool IsVideo { get; set; }
public bool IsSystem { get; set; }
public string FieldOptions { get; set; }
public bool AutoDeletePhoto { get; set; }
public IList<int> ActionIds { get; set; }
}
