/*
 * Stores and reads custom instance views in one SQLite table through IDbManager, converting rows
 * between CustomInstanceViewDto and CustomInstanceViewStandard. Every public method takes one
 * shared lock, so lookups, updates and the remove-then-insert step in Insert do not interleave
 * across threads. The private helpers take the same lock again, which C# lock allows on the owning
 * thread. Rows are told apart by view type, stored as its JSON string, and by query: an empty
 * query marks a plain view, a non-empty one a search view. Lookups and removals log and swallow
 * exceptions, returning null or an empty list, while the status, reliable and clear calls let them
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models.Dao;

public class CustomInstanceViewDaoSqLiteNet : ICustomInstanceViewDao
{
    private const string TableName = "CustomInstanceViewsTable";
    /// <summary>
    /// IS is SQLite's null-aware equality. Callers turn null conditions and query into empty
    /// strings, matching what the DTO stores, so a null argument finds the plain row.
    /// </summary>
    private const string SqlRequestForGridViewByIdCoIdConditionsQuery = "SELECT * FROM " + TableName + " WHERE Id IS ? AND CoId IS ? AND Conditions IS ? AND Query IS ? AND ViewType IS ?";
    private const string SqlRequestForDeleteGridViewByIdCoIdConditionsQuery = "DELETE FROM " + TableName + " WHERE Id IS ? AND CoId IS ? AND Conditions IS ? AND Query IS ? AND ViewType IS ?";
    private const string SqlRequestForViewsByCoIdConditionsQuery = "SELECT * FROM " + TableName + " WHERE CoId IS ? AND Conditions IS ? AND Query IS ? AND ViewType IS ?";
    /// <summary>
    /// With an empty-string argument, &lt;&gt; picks every row whose query is non-empty. A NULL
    /// Query makes &lt;&gt; yield NULL, so such rows are not matched.
    /// </summary>
    private const string SqlRequestForQueryView = "SELECT * FROM " + TableName + " WHERE Query <> ? AND ViewType IS ?";
    private const string SqlRequestForDeleteQueryView = "DELETE FROM " + TableName + " WHERE Query <> ? AND ViewType IS ?";
    private const string SqlRequestForRelatedViewByIdsQuery = "SELECT * FROM " + TableName + " WHERE Id IS ? AND CoId IS ? AND ParentCiId IS ? AND ParentCoId IS ? AND ParentFieldId IS ? AND Query IS ? AND ViewType IS ?";
    /// <summary>
    /// Like the single related lookup but without ParentFieldId, so it matches rows for every
    /// parent field.
    /// </summary>
    private const string SqlRequestForRelatedViewsByIdsQuery = "SELECT * FROM " + TableName + " WHERE Id IS ? AND CoId IS ? AND ParentCiId IS ? AND ParentCoId IS ? AND Query IS ? AND ViewType IS ?";
    private const string SqlRequestForDeleteRelatedViewByIdsQuery = "DELETE FROM " + TableName + " WHERE Id IS ? AND CoId IS ? AND ParentCiId IS ? AND ParentCoId IS ? AND ParentFieldId IS ? AND Query IS ? AND ViewType IS ?";
    private const string SqlRequestSetStatusForGridViewByIdCoIdConditionsQuery = "UPDATE " + TableName + " SET Status = ? WHERE Id IS ? AND CoId IS ? AND Conditions IS ? AND Query IS ? AND ViewType IS ?";
    /// <summary>
    /// Neither reliable update filters by view type, so Grid and Related rows are both changed.
    /// </summary>
    private const string SqlRequestSetReliableForGridViewByIdCoIdQuery = "UPDATE " + TableName + " SET Reliable = ? WHERE Id IS ? AND CoId IS ?";
    private const string SqlRequestSetReliableForGridViewByCoIdQuery = "UPDATE " + TableName + " SET Reliable = ? WHERE CoId IS ?";
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomInstanceViewDaoSqLiteNet>();
    private readonly IDbManager _dbManager;
    /// <summary>
    /// Guards every database call of this instance; a second DAO over the same table would not
    /// share it.
    /// </summary>
    private readonly object _locker = new();

    public CustomInstanceViewDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void Insert(CustomInstanceView data, int coId, string conditions, string query, long timeOfLastSync)
    {
        lock (_locker)
        {
            // Only the standard model maps to a row; any other implementation is dropped without
            // an error.
            if (data is not CustomInstanceViewStandard viewStandard)
            {
                return;
            }

            // The DTO takes conditions and query from the arguments first, falling back to the
            // view's own values and then to empty.
            var viewDto = new CustomInstanceViewDto(viewStandard, coId, conditions, query, timeOfLastSync);
            // View types other than Grid and Related are inserted without removing any earlier
            // row.
            switch (viewStandard.ViewType)
            {
                case CustomInstanceViewType.Grid:
                {
                    // A plain grid is keyed by id, coId and conditions with empty query; the old
                    // row is deleted first so one row per key remains.
                    if (string.IsNullOrEmpty(query))
                    {
                        RemoveGridIfNeed(data, coId, conditions);
                    }
                    else
                    {
                        // For a search grid, every Grid row with a non-empty query is deleted
                        // whatever its id or coId, leaving only the one inserted below.
                        RemoveGridQueryIfNeed();
                    }

                    break;
                }
                case CustomInstanceViewType.Related:
                {
                    if (string.IsNullOrEmpty(query))
                    {
                        // A plain related view is keyed by id, coId, parent ids and parent field.
                        RemoveRelatedIfNeed(coId, viewStandard);
                    }
                    else
                    {
                        RemoveRelatedQueryIfNeed();
                    }
                    break;
                }
            }
            _dbManager.Insert(viewDto);
        }
    }

    public void RemoveGrid(int id, int coId, string conditions, string query = null)
    {
        lock (_locker)
        {
            try
            {
                // Query<T> runs the DELETE and its result list is ignored. Example: RemoveGrid(5,
                // 2, null) deletes the row with Id 5, CoId 2, empty conditions, empty query and
                // the Grid type string.
                _dbManager.Query<CustomInstanceViewDto>(SqlRequestForDeleteGridViewByIdCoIdConditionsQuery,
                    id, coId, conditions ?? string.Empty, query ?? string.Empty, JsonConvert.SerializeObject(CustomInstanceViewType.Grid));
            }
            catch (Exception e)
            {
                Logger.Error($"RemoveGrid throw {e.Message} {e.StackTrace}", e);
            }
        }
    }

    public void RemoveRelated(int id, int coId, int parentCiId, int parentCoId, int parentFieldId, string query = null)
    {
        lock (_locker)
        {
            try
            {
                _dbManager.Query<CustomInstanceViewDto>(SqlRequestForDeleteRelatedViewByIdsQuery,
                    id, coId, parentCiId, parentCoId, parentFieldId, query ?? string.Empty, JsonConvert.SerializeObject(CustomInstanceViewType.Related));
            }
            catch (Exception e)
            {
                Logger.Error($"RemoveRelated throw {e.Message} {e.StackTrace}", e);
            }
        }
    }

    public CustomInstanceView GetGrid(int id, int coId, string conditions, string query)
    {
        lock (_locker)
        {
            try
            {
                var result = _dbManager.Query<CustomInstanceViewDto>(SqlRequestForGridViewByIdCoIdConditionsQuery,
                    id, coId, conditions ?? string.Empty, query ?? string.Empty, JsonConvert.SerializeObject(CustomInstanceViewType.Grid));
                // If several rows match, only the first returned is used.
                if (result.Count > 0)
                {
                    return new CustomInstanceViewStandard(result.FirstOrDefault());
                }
            }
            catch (Exception e)
            {
                Logger.Error($"GetGrid throw {e.Message} {e.StackTrace}", e);
            }

            return null;
        }
    }

    public CustomInstanceView GetRelated(int id, int coId, int parentCiId, int parentCoId, int parentFieldId, string query)
    {
        lock (_locker)
        {
            try
            {
                var result = _dbManager.Query<CustomInstanceViewDto>(SqlRequestForRelatedViewByIdsQuery,
                    id, coId, parentCiId, parentCoId, parentFieldId, query ?? string.Empty, JsonConvert.SerializeObject(CustomInstanceViewType.Related));
                // An empty result returns null here; an exception also ends in null after logging.
                if (result.Count == 0)
                {
                    return null;
                }

                return new CustomInstanceViewStandard(result[0]);
            }
            catch (Exception e)
            {
                Logger.Error($"GetRelated throw {e.Message} {e.StackTrace}", e);
            }

            return null;
        }
    }

    public IList<CustomInstanceView> GetRelatedList(int id, int coId, int parentCiId, int parentCoId, string query)
    {
        lock (_locker)
        {
            try
            {
                // The DTOs are converted inside the try, so a row that fails to parse discards the
                // whole list in favour of an empty one.
                return _dbManager.Query<CustomInstanceViewDto>(SqlRequestForRelatedViewsByIdsQuery,
                        id, coId, parentCiId, parentCoId, query ?? string.Empty, JsonConvert.SerializeObject(CustomInstanceViewType.Related))
                    .Select(x => new CustomInstanceViewStandard(x)).Cast<CustomInstanceView>()
                    .ToList();
            }
            catch (Exception e)
            {
                Logger.Error($"GetRelated throw {e.Message} {e.StackTrace}", e);
            }

            return new List<CustomInstanceView>();
        }
    }

    public IList<CustomInstanceView> GetGridList(int coId)
    {
        lock (_locker)
        {
            var result = new List<CustomInstanceViewStandard>();
            try
            {
                // Only plain grids are listed: both conditions and query must be empty, so
                // filtered and search grids are left out.
                var listData = _dbManager.Query<CustomInstanceViewDto>(SqlRequestForViewsByCoIdConditionsQuery,
                    coId, string.Empty, string.Empty, JsonConvert.SerializeObject(CustomInstanceViewType.Grid));
                result.AddRange(listData.Select(dto => new CustomInstanceViewStandard(dto)));
            }
            catch (Exception e)
            {
                Logger.Error($"GetGridList throw {e.Message} {e.StackTrace}", e);
            }

            return result.Cast<CustomInstanceView>().ToList();
        }
    }

    public void SetStatusToGrid(int id, int coId, string conditions, string query, InstanceViewStatuses status)
    {
        // Serialization needs no shared state, so it runs before the lock is taken.
        var statusStr = JsonConvert.SerializeObject(status);
        var typeStr = JsonConvert.SerializeObject(CustomInstanceViewType.Grid);
        lock (_locker)
        {
            // No try/catch here: database errors reach the caller.
            _dbManager.Query<CustomInstanceViewDto>(SqlRequestSetStatusForGridViewByIdCoIdConditionsQuery,
                statusStr, id, coId, conditions ?? string.Empty, query ?? string.Empty, typeStr);
        }
    }

    public void SetReliable(int id, int coId, bool isReliable)
    {
        lock (_locker)
        {
            _dbManager.Query<CustomInstanceViewDto>(SqlRequestSetReliableForGridViewByIdCoIdQuery, isReliable, id, coId);
        }
    }

    public void SetReliable(int coId, bool isReliable)
    {
        lock (_locker)
        {
            _dbManager.Query<CustomInstanceViewDto>(SqlRequestSetReliableForGridViewByCoIdQuery, isReliable, coId);
        }
    }

    /// <summary>
    /// Empties the whole table for all view types.
    /// </summary>
    public void ClearTable()
    {
        lock (_locker)
        {
            _dbManager.ClearTable<CustomInstanceViewDto>();
        }
    }

    /// <summary>
    /// Finds whether any Grid search row exists; only the first match is turned into a view.
    /// </summary>
    private CustomInstanceView GetGridQuery()
    {
        lock (_locker)
        {
            try
            {
                var result = _dbManager.Query<CustomInstanceViewDto>(SqlRequestForQueryView,
                    string.Empty, JsonConvert.SerializeObject(CustomInstanceViewType.Grid));
                if (result.Count > 0)
                {
                    return new CustomInstanceViewStandard(result.FirstOrDefault());
                }
            }
            catch (Exception e)
            {
                Logger.Error($"GetQuery throw {e.Message} {e.StackTrace}", e);
            }

            return null;
        }
    }

    private void RemoveGridQuery()
    {
        lock (_locker)
        {
            try
            {
                _dbManager.Query<CustomInstanceViewDto>(SqlRequestForDeleteQueryView,
                    string.Empty, JsonConvert.SerializeObject(CustomInstanceViewType.Grid));
            }
            catch (Exception e)
            {
                Logger.Error($"RemoveQuery throw {e.Message} {e.StackTrace}", e);
            }
        }
    }

    private void RemoveGridQueryIfNeed()
    {
        // The lookup serves only the trace line's id; RemoveGridQuery then deletes every Grid
        // search row, not only this one.
        var result = GetGridQuery();
        if (result == null)
        {
            return;
        }

        Logger.Trace($"Remove query grid from db viewId: {result.Id}");
        RemoveGridQuery();
    }

    /// <summary>
    /// Same as GetGridQuery but for Related search rows.
    /// </summary>
    private CustomInstanceView GetRelatedQuery()
    {
        lock (_locker)
        {
            try
            {
                var result = _dbManager.Query<CustomInstanceViewDto>(SqlRequestForQueryView,
                    string.Empty, JsonConvert.SerializeObject(CustomInstanceViewType.Related));
                if (result.Count > 0)
                {
                    return new CustomInstanceViewStandard(result.FirstOrDefault());
                }
            }
            catch (Exception e)
            {
                Logger.Error($"GetQuery throw {e.Message} {e.StackTrace}", e);
            }

            return null;
        }
    }

    private void RemoveRelatedQuery()
    {
        lock (_locker)
        {
            try
            {
                _dbManager.Query<CustomInstanceViewDto>(SqlRequestForDeleteQueryView,
                    string.Empty, JsonConvert.SerializeObject(CustomInstanceViewType.Related));
            }
            catch (Exception e)
            {
                Logger.Error($"RemoveRelatedQuery throw {e.Message} {e.StackTrace}", e);
            }
        }
    }

    private void RemoveRelatedQueryIfNeed()
    {
        // As with grids, the removal below deletes every Related search row.
        var result = GetRelatedQuery();
        if (result == null)
        {
            return;
        }

        Logger.Trace($"Remove query related from db viewId: {result.Id}");
        RemoveRelatedQuery();
    }

    private void RemoveRelatedIfNeed(int coId, CustomInstanceViewStandard data)
    {
        // The null query becomes empty in the lookup, so only the plain related row with matching
        // parent field is found.
        var result = GetRelated(data.Id, coId, data.ParentCiId, data.ParentCoId, data.ParentFieldId, null);
        if (result == null)
        {
            return;
        }

        Logger.Trace($"Remove related from db coId: {coId} viewId: {result.Id}");
        RemoveRelated(data.Id, coId, data.ParentCiId, data.ParentCoId, data.ParentFieldId, null);
    }

    private void RemoveGridIfNeed(CustomInstanceView data, int coId, string conditions)
    {
        // RemoveGrid gets result.Id, equal to data.Id because the lookup matched on it.
        var result = GetGrid(data.Id, coId, conditions, null);
        if (result == null)
        {
            return;
        }

        Logger.Trace($"Remove grid from db coId: {coId} viewId: {result.Id}");
        RemoveGrid(result.Id, coId, conditions, null);
    }
}
