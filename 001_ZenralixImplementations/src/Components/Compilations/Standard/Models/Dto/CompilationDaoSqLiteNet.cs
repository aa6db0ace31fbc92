using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using Zenralix.Implementations.Components.Compilations.Standard.Models;
using Zenralix.Interfaces.Components.Compilations.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Compilations.Standard.Models.Dto;

/// <summary>
/// Stored compilations; the parent template and the actions are kept as JSON text.
/// </summary>
public class CompilationDaoSqLiteNet : ICompilationDao
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CompilationDaoSqLiteNet>();

    private readonly IDbManager _dbManager;

    public CompilationDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    /// <summary>
    /// A compilation already stored under the id is replaced.
    /// </summary>
    public void Insert(ICompilationOrder data)
    {
        _dbManager.Insert(new CompilationDto(data));
    }

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public ICompilationOrder Get(int id)
    {
        var dto = _dbManager.Get<CompilationDto>(id);
        return dto == null ? null : new CompilationOrderStandard(dto);
    }

    public IList<ICompilationOrder> GetList()
    {
        try
        {
            return _dbManager.GetList<CompilationDto>().Select(dto => (ICompilationOrder)new CompilationOrderStandard(dto)).ToList();
        }
        catch (Exception e)
        {
            Logger.Error($"GetList throw {e.Message} {e.StackTrace}", e);
            return new List<ICompilationOrder>();
        }
    }

    public void ClearTable()
    {
        _dbManager.ClearTable<CompilationDto>();
    }

    public void Remove(int id)
    {
        _dbManager.Remove<CompilationDto>(id);
    }
}

[Table("CompilationsTable")]
public class CompilationDto
{
    [PrimaryKey]
    public int Id { get; set; }

    public string Hash { get; set; }

    /// <summary>
    /// JSON text of the parent template {id, hash}.
    /// </summary>
    public string Parent { get; set; }

    /// <summary>
    /// JSON text of the action templates [{id, hash}].
    /// </summary>
    public string CompilationActions { get; set; }

    public CompilationDto()
    {
    }

    public CompilationDto(ICompilationOrder data)
    {
        Id = data.Id;
        Hash = data.Hash;
        Parent = JsonConvert.SerializeObject(data.Parent, Formatting.None);
        CompilationActions = JsonConvert.SerializeObject(data.CompilationActions, Formatting.None);
    }
}
