using Zenralix.Implementations.Components.Custom.Filters.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Filters.Models.Beans;

using System.Runtime.Serialization;

namespace Zenralix.Implementations.Components.Custom.Filters.Standard.Models.Beans;

/// <summary>
/// Represents a standard implementation of the CustomFilter abstract class
/// tailored for specific usage scenarios. Provides concrete behaviors
/// and properties for managing and configuring custom filters
/// associated with identifiers from Custom Objects.
/// </summary>
[DataContract]
public class CustomFilterStandard :
	CustomFilter
{
	/// <summary>
	/// CoId is kept only inside the object and is set only from the stored row.
	/// </summary>
	private int CoId { get; }

	/// <summary>
	/// Represents a standardized implementation of a custom filter, containing properties and methods
	/// specific to filter management.
	/// </summary>
	public CustomFilterStandard(CustomFilterDto dto)
	{
		// Name and Condition are copied as they are; a null value in the row stays null.
		_id = dto.Id;
		CoId = dto.CoId;
		_hash = dto.Hash;
		_name = dto.Name;
		_condition = dto.Condition;
	}
}
