/*
 * Keeps one list of integer ids per coId in SQLite through IDbManager, with the list stored as
 * JSON. Get hides failures by logging them and returning an empty list. Remove subtracts ids from
 * the stored list and deletes the row once none remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;
using Newtonsoft.Json;
using SQLite;


namespace Zenralix.Implementations.Components.Custom.InstanceQuickCaches.Standard.Dao;

public class CustomInstanceQuickCacheDaoSqLiteNet : ICustomInstanceQuickCacheDao
{
    /// <summary>
    /// The logger is static and shared by all instances.
    /// </summary>
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomInstanceQuickCacheDaoSqLiteNet>();
    private readonly IDbManager _dbManager;

    public CustomInstanceQuickCacheDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void ClearTable()
    {
        _dbManager.ClearTable<CustomInstanceQuickCacheDto>();
    }

    public void Insert(QuickCachingIdsData item)
    {
        _dbManager.Insert(new CustomInstanceQuickCacheDto(item));
    }

    public QuickCachingIdsData Get(int coId)
    {
        var ids = new List<int>();
        try
        {
            var item = _dbManager.Get<CustomInstanceQuickCacheDto>(coId);
            // A missing row gives an empty list, not null.
            ids = item != null ? JsonConvert.DeserializeObject<List<int>>(item.CiIds) : new List<int>();
        }
        catch (Exception ex)
        {
            // Lookup or JSON errors are logged at debug level and swallowed, so the caller gets
            // the empty list set up before the try.
            Logger.Debug($"Get {coId} throw {ex.Message} {ex.StackTrace}", ex);
        }

        return new QuickCachingIdsData(coId, ids);
    }

    public IList<QuickCachingIdsData> GetList()
    {
        var cachingIdsData = _dbManager.GetList<CustomInstanceQuickCacheDto>();
        var ciList = new List<QuickCachingIdsData>();
        foreach (var item in cachingIdsData)
        {
            // Unlike Get, this has no try/catch, so a malformed CiIds string throws out of
            // GetList.
            ciList.Add(new QuickCachingIdsData(item.CoId, JsonConvert.DeserializeObject<IList<int>>(item.CiIds)));
        }

        return ciList;
    }

    public void Remove(QuickCachingIdsData item)
    {
        var oldData = _dbManager.Get<CustomInstanceQuickCacheDto>(item.CoId);
        if (oldData == null)
        {
            // Removing from a coId with no row is logged and otherwise ignored.
            Logger.Debug($"Try remove absent item with coId = {item.CoId}");
            return;
        }

        // Stored ids [1,2,3] minus item ids [2,5] gives [1,3], which Insert writes back. Removing
        // [1,2,3] leaves nothing, and the row is deleted.
        var newIds = JsonConvert.DeserializeObject<IList<int>>(oldData.CiIds)
            .Where(x => !item.CiIds.Contains(x)).ToList();
        if (newIds.Count > 0)
        {
            Insert(new QuickCachingIdsData(item.CoId, newIds));
        }
        else
        {
            _dbManager.Remove<CustomInstanceQuickCacheDto>(item.CoId);
        }
    }
}
