
using Zenralix.Implementations.Components.Custom.Filters.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Filters.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Filters.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;

using SQLite;


namespace Zenralix.Implementations.Components.Custom.Filters.Standard.Models.Dao;

/// <summary>
/// Represents the SQLite implementation of the data access object for custom filters.
/// </summary>
public class CustomFilterDaoSqLiteNet :
	CustomResourceDaoSqLiteNet<CustomFilter, CustomFilterDto>,
	ICustomFilterDao
{
	/// <summary>
	/// This name must match the Table attribute on CustomFilterDto and the table named in the SQL
	/// below.
	/// </summary>
	private const string TableName = "CustomFiltersTable";

	/// <summary>
	/// IS lets NULL parameters match NULL columns; the parameters bind Id first, then CoId.
	/// </summary>
	private const string SqlRequestForFilterByIdCoId = "SELECT * FROM CustomFiltersTable WHERE Id IS ? AND CoId IS ?";

	private const string SqlRequestForFiltersByCoId = "SELECT * FROM CustomFiltersTable WHERE CoId IS ?";

	/// <summary>
	/// Deletes one filter, scoped by both filter ID and CoId.
	/// </summary>
	private const string SqlRequestForDeleteFilterByIdCoId =
		"DELETE FROM CustomFiltersTable WHERE Id IS ? AND CoId IS ?";

	/// <summary>
	/// Deletes every cached filter for one CoId.
	/// </summary>
	private const string SqlRequestForDeleteFiltersByCoId = "DELETE FROM CustomFiltersTable WHERE CoId IS ?";

	/// <inheritdoc />
	public CustomFilterDaoSqLiteNet(IDbManager dbManager) : base(dbManager)
	{
	}

	/// <inheritdoc />
	public override string SqlRequestForResourceByIdCoId => SqlRequestForFilterByIdCoId;

	/// <inheritdoc />
	public override string SqlRequestForResourcesByCoId => SqlRequestForFiltersByCoId;

	/// <inheritdoc />
	public override string SqlRequestForDeleteResourcesByIdCoId => SqlRequestForDeleteFilterByIdCoId;

	/// <inheritdoc />
	public override string SqlRequestForDeleteResourcesByCoId => SqlRequestForDeleteFiltersByCoId;

	/// <inheritdoc />
	public override CustomFilter CreateResource(CustomFilterDto dto)
	{
		// Filters have no JSON columns, so the row maps onto the object field by field.
		return new CustomFilterStandard(dto);
	}

	/// <inheritdoc />
	public override CustomFilterDto CreateDto(CustomFilter data, int coId, long timeOfLastSync) =>
		new(data, coId, timeOfLastSync);
}

/// <summary>
/// Represents the data transfer object for handling custom filter data.
/// </summary>
[Table("CustomFiltersTable")]
public class CustomFilterDto :
	ICustomResourceDto
{
	/// <inheritdoc />
	[PrimaryKey]
	[AutoIncrement]
	[Unique]
	public int PrKey { get; set; }

	/// <inheritdoc />
	public int Id { get; set; }

	/// <inheritdoc />
	public int CoId { get; set; }

	/// <inheritdoc />
	public long Hash { get; set; }

	/// <summary>
	/// Represents the name of a custom filter. Used to identify the filter.
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// Represents the script condition of a custom filter.
	/// </summary>
	public string Condition { get; set; }

	public CustomFilterDto()
	{
	}

	/// <summary>
	/// Represents a Data Transfer Object (DTO) for handling custom filter data.
	/// </summary>
	public CustomFilterDto(CustomFilter data, int coId, long timeOfLastSync)
	{
		Id = data.Id;
		CoId = coId;
		// As with forms, Hash holds the time of the last sync and is compared by the base class.
		Hash = timeOfLastSync;
		Name = data.Name;
		Condition = data.Condition;
	}
}
