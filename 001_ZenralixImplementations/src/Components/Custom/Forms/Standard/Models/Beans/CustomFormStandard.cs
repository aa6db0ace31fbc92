using Newtonsoft.Json;

using Zenralix.Implementations.Components.Custom.Forms.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Forms.Models.Beans;

using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.Custom.Forms.Standard.Models.Beans;

/// <summary>
/// Represents a standard implementation of the CustomForm abstract class
/// tailored for specific usage scenarios. Provides concrete behaviors
/// and properties for managing and configuring custom forms
/// associated with identifiers from Custom Objects.
/// </summary>
[DataContract]
public class CustomFormStandard :
	CustomForm
{
	/// <summary>
	/// The identifier must be obtained from SystemObjects or CustomObjects.
	/// </summary>
	public int CoId { get; set; }

	/// <summary>
	/// Represents a custom form standard implementation.
	/// </summary>
	public CustomFormStandard()
	{
	}

	/// <summary>
	/// Represents a standardized implementation of a custom form, containing properties and methods
	/// specific to form management.
	/// </summary>
	public CustomFormStandard(CustomFormDto dto)
	{
		// The JSON columns written by CustomFormDto are read back here, so the element types must
		// match those used when the row was written.
		_id = dto.Id;
		CoId = dto.CoId;
		_hash = dto.Hash;
		// If the column holds "null" or is empty, the result is null rather than an empty list;
		// rows written by CustomFormDto always hold at least "[]".
		_customFields = JsonConvert.DeserializeObject<List<CustomFormField>>(dto.CustomFields);
		_name = dto.Name;
		_order = dto.Order;
		_readOnly = dto.ReadOnly;
		_relatedList = JsonConvert.DeserializeObject<List<CustomFormRelatedItem>>(dto.RelatedList);
		_referencesToList = JsonConvert.DeserializeObject<List<CustomFormReferenceToListItem>>(dto.ReferencesToList);
		_scriptCondition = dto.ScriptCondition;
		_visualization = JsonConvert.DeserializeObject<List<CustomFormTab>>(dto.Visualization);
	}
}
