using Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Custom.Presavers.Standard.Models.Dao.SqLiteNet;

/// <summary>
/// Local drafts of record forms: one row per draft in PresaveInstancesTable and one row per field
/// in PresaveInstanceFieldsTable, linked by the draft's PrKey. Nothing here goes to the server.
/// </summary>
public class PresaveInstanceDaoStandard : IPresaveInstanceDao
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<PresaveInstanceDaoStandard>();

    private const string SqlRequestForPresavesByCoIdCiId =
        "SELECT * FROM PresaveInstancesTable WHERE CoId IS ? AND CiId IS ?";

    private const string SqlRequestForPresavesByStatus =
        "SELECT * FROM PresaveInstancesTable WHERE Status IS ?";

    private const string SqlRequestForPresavesByParent =
        "SELECT * FROM PresaveInstancesTable WHERE CoId IS ? AND CiId IS ? " +
        "AND ParentCoId IS ? AND ParentCiId IS ? AND ParentFieldId IS ?";

    private const string SqlRequestForPresavesByParentStatus = SqlRequestForPresavesByParent + " AND Status IS ?";

    /// <summary>
    /// A record is new while it has a temporary (negative) id or is not inserted on the server.
    /// </summary>
    private const string SqlRequestForNewPresavesByParent =
        "SELECT * FROM PresaveInstancesTable WHERE CoId IS ? " +
        "AND ParentCoId IS ? AND ParentCiId IS ? AND ParentFieldId IS ? AND (CiId < 0 OR Inserted IS 0)";

    private const string SqlRequestForDeletePresaveByPrKey =
        "DELETE FROM PresaveInstancesTable WHERE PrKey IS ?";

    private const string SqlRequestForFieldsByPresaveId =
        "SELECT * FROM PresaveInstanceFieldsTable WHERE PresaveId IS ?";

    private const string SqlRequestForDeleteFieldsByPresaveId =
        "DELETE FROM PresaveInstanceFieldsTable WHERE PresaveId IS ?";

    private readonly IDbManager _dbManager;

    public PresaveInstanceDaoStandard(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void ClearTables()
    {
        _dbManager.ClearTable<PresaveInstanceDto>();
        _dbManager.ClearTable<PresaveInstanceFieldDto>();
    }

    /// <summary>
    /// Adds a draft; a draft already stored under the same keys is not replaced (callers delete it
    /// first).
    /// </summary>
    public void Insert(PresaveInstance instance)
    {
        if (instance == null) return;
        try
        {
            _dbManager.RunInTransaction(() =>
            {
                var dto = new PresaveInstanceDto(instance);
                // The insert sets PrKey, which the field rows point at.
                _dbManager.Insert(dto);
                _dbManager.InsertAll((instance.Fields ?? new List<PresaveInstanceField>())
                    .Select(x => new PresaveInstanceFieldDto(dto.PrKey, x)).ToList());
            });
        }
        catch (Exception e)
        {
            Logger.Error($"Insert presave coId = {instance.CoId}, ciId = {instance.CiId} throws {e.Message} {e.StackTrace}", e);
        }
    }

    public IList<PresaveInstance> Get(int coId, int ciId)
    {
        return Read(SqlRequestForPresavesByCoIdCiId, coId, ciId);
    }

    public IList<PresaveInstance> Get(PresaveStatuses status)
    {
        return Read(SqlRequestForPresavesByStatus, (int)status);
    }

    public void Delete(int coId, int ciId, int parentCoId, int parentCiId, int parentFieldId)
    {
        Remove(SqlRequestForPresavesByParent, coId, ciId, parentCoId, parentCiId, parentFieldId);
    }

    public void Delete(int coId, int ciId, int parentCoId, int parentCiId, int parentFieldId, PresaveStatuses status)
    {
        Remove(SqlRequestForPresavesByParentStatus, coId, ciId, parentCoId, parentCiId, parentFieldId, (int)status);
    }

    public void DeleteAll(int coId, int ciId)
    {
        Remove(SqlRequestForPresavesByCoIdCiId, coId, ciId);
    }

    /// <summary>
    /// Each id once, in ascending order.
    /// </summary>
    public IList<int> GetNewInstances(int coId, int parentCoId, int parentCiId, int parentFieldId)
    {
        try
        {
            return _dbManager.Query<PresaveInstanceDto>(SqlRequestForNewPresavesByParent, coId, parentCoId, parentCiId, parentFieldId)
                .Select(x => x.CiId).Distinct().OrderBy(x => x).ToList();
        }
        catch (Exception e)
        {
            Logger.Error($"GetNewInstances coId = {coId} throws {e.Message} {e.StackTrace}", e);
            return new List<int>();
        }
    }

    /// <summary>
    /// Drafts in the order they were stored. A failed read is logged and gives an empty list.
    /// </summary>
    private IList<PresaveInstance> Read(string query, params object[] args)
    {
        try
        {
            return _dbManager.Query<PresaveInstanceDto>(query, args)
                .OrderBy(x => x.PrKey)
                .Select(x => x.ToPresaveInstance(_dbManager.Query<PresaveInstanceFieldDto>(SqlRequestForFieldsByPresaveId, x.PrKey)
                    .OrderBy(f => f.PrKey).ToList()))
                .ToList();
        }
        catch (Exception e)
        {
            Logger.Error($"Read presaves throws {e.Message} {e.StackTrace}", e);
            return new List<PresaveInstance>();
        }
    }

    /// <summary>
    /// Deletes the drafts the query selects together with their field rows.
    /// </summary>
    private void Remove(string query, params object[] args)
    {
        try
        {
            _dbManager.RunInTransaction(() =>
            {
                foreach (var dto in _dbManager.Query<PresaveInstanceDto>(query, args))
                {
                    _dbManager.Query<PresaveInstanceFieldDto>(SqlRequestForDeleteFieldsByPresaveId, dto.PrKey);
                    _dbManager.Query<PresaveInstanceDto>(SqlRequestForDeletePresaveByPrKey, dto.PrKey);
                }
            });
        }
        catch (Exception e)
        {
            Logger.Error($"Delete presaves throws {e.Message} {e.StackTrace}", e);
        }
    }
}
