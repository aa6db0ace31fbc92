using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Custom.Resources.Standard.Models.Dao;

/// <summary>
/// Base SQLite-net DAO for per-object resources. Each subclass names its own table through the SQL
/// strings (parameters bind Id first, then CoId) and converts between the bean and its row.
/// </summary>
public abstract class CustomResourceDaoSqLiteNet<T, TDto> : ICustomResourceDao<T>
    where T : CustomResource
    where TDto : class, ICustomResourceDto, new()
{
    private readonly IDbManager _dbManager;

    protected CustomResourceDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public abstract string SqlRequestForResourceByIdCoId { get; }

    public abstract string SqlRequestForResourcesByCoId { get; }

    public abstract string SqlRequestForDeleteResourcesByIdCoId { get; }

    public abstract string SqlRequestForDeleteResourcesByCoId { get; }

    /// <summary>
    /// Only tables with an Alias column have this query (parameters: alias, then CoId); without it
    /// a lookup by alias finds nothing.
    /// </summary>
    public virtual string SqlRequestForResourceByAliasCoId => null;

    public abstract T CreateResource(TDto dto);

    public abstract TDto CreateDto(T data, int coId, long timeOfLastSync);

    public void Insert(T data, int coId, long timeOfLastSync)
    {
        _dbManager.Insert(CreateDto(data, coId, timeOfLastSync));
    }

    public void InsertAll(IList<T> data, int coId, long timeOfLastSync)
    {
        _dbManager.InsertAll(data.Select(item => CreateDto(item, coId, timeOfLastSync)).ToList());
    }

    public T Get(int resourceId, int coId)
    {
        return First(SqlRequestForResourceByIdCoId, resourceId, coId);
    }

    public T Get(string resourceAlias, int coId)
    {
        return SqlRequestForResourceByAliasCoId == null
            ? null
            : First(SqlRequestForResourceByAliasCoId, resourceAlias, coId);
    }

    public void Remove(int resourceId, int coId)
    {
        // The delete runs through Query; it returns no rows.
        _dbManager.Query<TDto>(SqlRequestForDeleteResourcesByIdCoId, resourceId, coId);
    }

    public void Remove(int coId)
    {
        _dbManager.Query<TDto>(SqlRequestForDeleteResourcesByCoId, coId);
    }

    public IList<T> GetList(int coId)
    {
        var list = new List<T>();
        try
        {
            foreach (var dto in _dbManager.Query<TDto>(SqlRequestForResourcesByCoId, coId))
            {
                list.Add(CreateResource(dto));
            }
        }
        catch (Exception exception)
        {
            // A row that cannot be rebuilt ends the read; the rows read before it are returned.
            Logger.Error($"Error during get list for coId '{coId}': " +
                         $"{exception.Message} {exception.StackTrace}", exception);
        }

        return list;
    }

    public void ClearTable()
    {
        _dbManager.ClearTable<TDto>();
    }

    private T First(string query, params object[] args)
    {
        try
        {
            var rows = _dbManager.Query<TDto>(query, args);
            if (rows.Count > 0)
            {
                return CreateResource(rows[0]);
            }
        }
        catch (Exception exception)
        {
            Logger.Error($"Error during get resource: {exception.Message} {exception.StackTrace}", exception);
        }

        return null;
    }

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomResourceDaoSqLiteNet<T, TDto>>();
}
