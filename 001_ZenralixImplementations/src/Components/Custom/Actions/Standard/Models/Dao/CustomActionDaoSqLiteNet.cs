using Newtonsoft.Json;
using SQLite;
using Zenralix.Implementations.Components.Custom.Actions.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Implementations.Components.Custom.Actions.Standard.Models.Dao;

/// <summary>
/// Binds the generic resource DAO to the actions table.
/// </summary>
public class CustomActionDaoSqLiteNet :
    CustomResourceDaoSqLiteNet<CustomAction, CustomActionDto>,
    ICustomActionDao
{
    /// <summary>
    /// Must match the Table attribute on CustomActionDto.
    /// </summary>
    private const string TableName = "CustomActionsTable";

    /// <summary>
    /// IS rather than = also matches a NULL parameter; Id (or Alias) binds first, then CoId.
    /// </summary>
    private const string SqlRequestForActionByIdCoId = $"SELECT * FROM {TableName} WHERE Id IS ? AND CoId IS ?";
    private const string SqlRequestForActionByAliasCoId = $"SELECT * FROM {TableName} WHERE Alias IS ? AND CoId IS ?";
    private const string SqlRequestForActionsByCoId = $"SELECT * FROM {TableName} WHERE CoId IS ?";
    private const string SqlRequestForDeleteActionByIdCoId = $"DELETE FROM {TableName} WHERE Id IS ? AND CoId IS ?";
    private const string SqlRequestForDeleteActionsByCoId = $"DELETE FROM {TableName} WHERE CoId IS ?";

    public CustomActionDaoSqLiteNet(IDbManager dbManager) : base(dbManager)
    {
    }

    public override string SqlRequestForResourceByIdCoId => SqlRequestForActionByIdCoId;

    public override string SqlRequestForResourceByAliasCoId => SqlRequestForActionByAliasCoId;

    public override string SqlRequestForResourcesByCoId => SqlRequestForActionsByCoId;

    public override string SqlRequestForDeleteResourcesByIdCoId => SqlRequestForDeleteActionByIdCoId;

    public override string SqlRequestForDeleteResourcesByCoId => SqlRequestForDeleteActionsByCoId;

    public override CustomAction CreateResource(CustomActionDto dto) => new CustomActionStandard(dto);

    public override CustomActionDto CreateDto(CustomAction data, int coId, long timeOfLastSync) =>
        new(data, coId, timeOfLastSync);
}

/// <summary>
/// Stored row of a custom action. Nested members are JSON text; the type and icon are stored as
/// their server names.
/// </summary>
[Table("CustomActionsTable")]
public class CustomActionDto : ICustomResourceDto
{
    /// <summary>
    /// The same Id can be stored under several CoIds, so each row has its own key. The queries
    /// above pick a row by Id and CoId together.
    /// </summary>
    [PrimaryKey, AutoIncrement, Unique]
    public int PrKey { get; set; }
    public int Id { get; set; }
    public int CoId { get; set; }
    /// <summary>
    /// Time of the last sync, not a content hash.
    /// </summary>
    public long Hash { get; set; }
    public string Name { get; set; }
    public string Alias { get; set; }
    public bool ClientHotButton { get; set; }
    public string ClientHotButtonOptions { get; set; }
    public int Order { get; set; }
    public int ExternalId { get; set; }
    public string Script { get; set; }
    public string MobileClientScript { get; set; }
    public string PortalScript { get; set; }
    public string ResponseScript { get; set; }
    public string Condition { get; set; }
    public string ActionType { get; set; }
    public bool ClientOnly { get; set; }
    public string FieldIds { get; set; }
    public string Icon { get; set; }
    public string Options { get; set; }
    public string ViewMode { get; set; }
    public string ViewType { get; set; }

    public CustomActionDto()
    {
    }

    public CustomActionDto(CustomAction data, int coId, long timeOfLastSync)
    {
        Id = data.Id;
        CoId = coId;
        Hash = timeOfLastSync;
        Name = data.Name;
        Alias = data.Alias;
        ClientHotButton = data.ClientHotButton;
        // A null value is stored as the text null, which reads back as null.
        ClientHotButtonOptions = JsonConvert.SerializeObject(data.ClientHotButtonOptions);
        Order = data.Order;
        ExternalId = data.ExternalId;
        Script = data.Script;
        MobileClientScript = data.MobileClientScript;
        PortalScript = data.PortalScript;
        ResponseScript = data.ResponseScript;
        Condition = data.Condition;
        // The description is stored, not the number. Reading it back goes through ReadEnum, which
        // gives Unknown or None for a name it cannot map.
        ActionType = data.ActionType.GetDescription();
        ClientOnly = data.ClientOnly;
        // A null list is stored as [], so the read side never gets null here.
        FieldIds = JsonConvert.SerializeObject(data.FieldIds ?? new List<int>());
        Icon = data.Icon.GetDescription();
        Options = JsonConvert.SerializeObject(data.Options);
        ViewMode = JsonConvert.SerializeObject(data.ViewMode);
        ViewType = JsonConvert.SerializeObject(data.ViewType);
    }
}
