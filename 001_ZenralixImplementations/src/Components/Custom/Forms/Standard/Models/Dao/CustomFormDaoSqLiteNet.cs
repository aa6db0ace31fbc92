using Zenralix.Implementations.Components.Custom.Forms.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Forms.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Forms.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;

using Newtonsoft.Json;

using SQLite;

using System.Collections.Generic;

namespace Zenralix.Implementations.Components.Custom.Forms.Standard.Models.Dao;

/// <summary>
/// Represents the SQLite implementation of the data access object for custom forms.
/// </summary>
public class CustomFormDaoSqLiteNet :
	CustomResourceDaoSqLiteNet<CustomForm, CustomFormDto>,
	ICustomFormDao
{
	/// <inheritdoc />
	public CustomFormDaoSqLiteNet(IDbManager dbManager) : base(dbManager)
	{
	}

	/// <summary>
	/// This name must match the Table attribute on CustomFormDto and the table named in the SQL
	/// below, or the queries hit a different table.
	/// </summary>
	private const string TableName = "CustomFormsTable";

	/// <summary>
	/// IS is used instead of = so that a NULL parameter still matches NULL columns; the ?
	/// placeholders bind Id first, then CoId.
	/// </summary>
	private const string SqlRequestForFormByIdCoId = "SELECT * FROM CustomFormsTable WHERE Id IS ? AND CoId IS ?";

	private const string SqlRequestForFormsByCoId = "SELECT * FROM CustomFormsTable WHERE CoId IS ?";

	/// <summary>
	/// Deletes one form, scoped by both form ID and CoId, since the same form Id can be stored
	/// under several CoIds.
	/// </summary>
	private const string SqlRequestForDeleteFormByIdCoId =
		"DELETE FROM CustomFormsTable WHERE Id IS ? AND CoId IS ?";

	/// <summary>
	/// Deletes every cached form for one CoId, for example before a fresh set is written.
	/// </summary>
	private const string SqlRequestForDeleteFormsByCoId = "DELETE FROM CustomFormsTable WHERE CoId IS ?";

	/// <inheritdoc />
	public override string SqlRequestForResourceByIdCoId => SqlRequestForFormByIdCoId;

	/// <inheritdoc />
	public override string SqlRequestForResourcesByCoId => SqlRequestForFormsByCoId;

	/// <inheritdoc />
	public override string SqlRequestForDeleteResourcesByIdCoId => SqlRequestForDeleteFormByIdCoId;

	/// <inheritdoc />
	public override string SqlRequestForDeleteResourcesByCoId => SqlRequestForDeleteFormsByCoId;

	/// <inheritdoc />
	public override CustomForm CreateResource(CustomFormDto dto)
	{
		// Rebuilds the form from its stored row, deserializing the JSON text columns back into
		// lists.
		return new CustomFormStandard(dto);
	}

	/// <inheritdoc />
	public override CustomFormDto CreateDto(CustomForm data, int coId, long timeOfLastSync) =>
		new(data, coId, timeOfLastSync);
}

/// <summary>
/// Represents the data transfer object for handling custom form data.
/// </summary>
[Table("CustomFormsTable")]
public class CustomFormDto :
	ICustomResourceDto
{
	/// <inheritdoc />
	[PrimaryKey]
	[AutoIncrement]
	[Unique]
	public int PrKey { get; set; }

	/// <inheritdoc />
	public int CoId { get; set; }

	/// <inheritdoc />
	public int Id { get; set; }

	/// <inheritdoc />
	public long Hash { get; set; }

	/// <summary>
	/// Represents the collection of custom fields associated with a custom form.
	/// </summary>
	public string CustomFields { get; set; }

	/// <summary>
	/// The name of the custom form.
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// The display order of the custom form in the list.
	/// </summary>
	public int Order { get; set; }

	/// <summary>
	/// Indicates whether the custom form is read-only.
	/// </summary>
	public bool ReadOnly { get; set; }

	/// <summary>
	/// The list of related items associated with the form.
	/// </summary>
	public string RelatedList { get; set; }

	/// <summary>
	/// The list of reference-to items associated with the form.
	/// </summary>
	public string ReferencesToList { get; set; }

	/// <summary>
	/// Represents a script condition associated with a custom form.
	/// </summary>
	public string ScriptCondition { get; set; }

	/// <summary>
	/// Represents the visualization representation of a custom form, holding serialized
	/// data of tabs and their associated properties.
	/// </summary>
	public string Visualization { get; set; }

	/// <summary>
	/// Represents a data transfer object (DTO) used for custom form data.
	/// </summary>
	public CustomFormDto()
	{
	}

	/// <summary>
	/// Represents a data transfer object (DTO) for a custom form, containing all necessary properties
	/// to initialize a CustomForm instance.
	/// </summary>
	public CustomFormDto(CustomForm data, int coId, long timeOfLastSync)
	{
		// Rows are scoped by CoId as well as Id; PrKey is assigned by SQLite and is never copied
		// from the form.
		Id = data.Id;
		CoId = coId;
		// The Hash column stores the time of the last sync, not a content hash; the base class
		// compares it to decide whether the cache is current.
		Hash = timeOfLastSync;
		// Null lists are stored as "[]" rather than "null", so reading the row back gives an empty
		// list instead of null.
		CustomFields = JsonConvert.SerializeObject(data.CustomFields ?? new List<CustomFormField>());
		Name = data.Name;
		Order = data.Order;
		ReadOnly = data.ReadOnly;
		RelatedList = JsonConvert.SerializeObject(data.RelatedList ?? new List<CustomFormRelatedItem>());
		ReferencesToList =
			JsonConvert.SerializeObject(data.ReferencesToList ?? new List<CustomFormReferenceToListItem>());
		ScriptCondition = data.ScriptCondition;
		// Tabs are stored as a single JSON string, because the table holds only flat columns.
		Visualization = JsonConvert.SerializeObject(data.Visualization ?? new List<CustomFormTab>());
	}
}
