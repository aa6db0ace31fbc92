using SQLite;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.UIRules.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;
using Zenralix.Interfaces.Components.Custom.UIRules.Models.Beans;
using Zenralix.Interfaces.Components.Custom.UIRules.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;

namespace Zenralix.Implementations.Components.Custom.UIRules.Standard.Models.Dao;

/// <summary>
/// Binds the generic resource DAO to the UI rules table.
/// </summary>
public class CustomUiRuleDaoSqLiteNet :
    CustomResourceDaoSqLiteNet<CustomUIRule, CustomUiRuleDto>,
    ICustomUiRuleDao
{
    /// <summary>
    /// Must match the Table attribute on CustomUiRuleDto.
    /// </summary>
    private const string TableName = "CustomUiRulesTable";

    /// <summary>
    /// IS rather than = also matches a NULL parameter; Id binds first, then CoId.
    /// </summary>
    private const string SqlRequestForUiRuleByIdCoId = $"SELECT * FROM {TableName} WHERE Id IS ? AND CoId IS ?";
    private const string SqlRequestForUiRulesByCoId = $"SELECT * FROM {TableName} WHERE CoId IS ?";
    private const string SqlRequestForDeleteUiRuleByIdCoId = $"DELETE FROM {TableName} WHERE Id IS ? AND CoId IS ?";
    private const string SqlRequestForDeleteUiRulesByCoId = $"DELETE FROM {TableName} WHERE CoId IS ?";

    public CustomUiRuleDaoSqLiteNet(IDbManager dbManager) : base(dbManager)
    {
    }

    public override string SqlRequestForResourceByIdCoId => SqlRequestForUiRuleByIdCoId;

    public override string SqlRequestForResourcesByCoId => SqlRequestForUiRulesByCoId;

    public override string SqlRequestForDeleteResourcesByIdCoId => SqlRequestForDeleteUiRuleByIdCoId;

    public override string SqlRequestForDeleteResourcesByCoId => SqlRequestForDeleteUiRulesByCoId;

    public override CustomUIRule CreateResource(CustomUiRuleDto dto) => new CustomUiRuleStandard(dto);

    public override CustomUiRuleDto CreateDto(CustomUIRule data, int coId, long timeOfLastSync) =>
        new(data, coId, timeOfLastSync);
}

/// <summary>
/// Stored row of a UI rule.
/// </summary>
[Table("CustomUiRulesTable")]
public class CustomUiRuleDto : ICustomResourceDto
{
    [PrimaryKey, AutoIncrement, Unique]
    public int PrKey { get; set; }
    public int Id { get; set; }
    public int CoId { get; set; }
    /// <summary>
    /// Time of the last sync, not a content hash.
    /// </summary>
    public long Hash { get; set; }
    public string Name { get; set; }
    public string Event { get; set; }
    public string Script { get; set; }

    public CustomUiRuleDto()
    {
    }

    public CustomUiRuleDto(CustomUIRule data, int coId, long timeOfLastSync)
    {
        Id = data.Id;
        CoId = coId;
        Hash = timeOfLastSync;
        Name = data.Name;
        Event = data.Event;
        Script = data.Script;
    }
}
