using SQLite;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Beans;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Custom.GlobalScripts.Standard.Dao;

/// <summary>
/// One row per global script, keyed by the server id.
/// </summary>
public class GlobalScriptsDaoSqLiteNet : IGlobalScriptsDao
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<GlobalScriptsDaoSqLiteNet>();

    private readonly IDbManager _dbManager;

    public GlobalScriptsDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void Insert(IList<GlobalScriptsItem> data)
    {
        _dbManager.InsertAll(data.Select(item => new GlobalScriptsDto(item)).ToList());
    }

    /// <summary>
    /// A failed read is logged and gives an empty list.
    /// </summary>
    public IList<GlobalScriptsItem> GetList()
    {
        try
        {
            return _dbManager.GetList<GlobalScriptsDto>()
                .Select(dto => (GlobalScriptsItem)new GlobalScriptsItemFromDto(dto))
                .ToList();
        }
        catch (Exception ex)
        {
            Logger.Error($"Get list throws {ex.Message} {ex.StackTrace}", ex);
            return new List<GlobalScriptsItem>();
        }
    }

    public void ClearTable()
    {
        _dbManager.ClearTable<GlobalScriptsDto>();
    }

    /// <summary>
    /// The bean's setters throw, so a stored row fills its protected fields here.
    /// </summary>
    private class GlobalScriptsItemFromDto : GlobalScriptsItem
    {
        public GlobalScriptsItemFromDto(GlobalScriptsDto dto)
        {
            _id = dto.Id;
            _active = dto.Active;
            _name = dto.Name;
            _loadOnDemand = dto.LoadOnDemand;
            _needsInclude = null;
            _description = dto.Description;
            _script = dto.Script;
        }
    }
}

[Table("GlobalScriptsTable")]
public class GlobalScriptsDto
{
    [PrimaryKey]
    public int Id { get; set; }

    public bool Active { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// The bean's effective value, in which needs_include already wins over load_on_demand.
    /// </summary>
    public bool LoadOnDemand { get; set; }

    public string Description { get; set; }

    public string Script { get; set; }

    public GlobalScriptsDto()
    {
    }

    public GlobalScriptsDto(GlobalScriptsItem item)
    {
        Id = item.Id;
        Active = item.Active;
        Name = item.Name;
        LoadOnDemand = item.LoadOnDemand;
        Description = item.Description;
        Script = item.Script;
    }
}
