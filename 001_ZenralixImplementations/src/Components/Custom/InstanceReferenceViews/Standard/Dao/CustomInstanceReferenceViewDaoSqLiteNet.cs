/*
 * Stores links of parentCoId, refCoId and syncViewId in SQLite using hand-built SQL. It returns
 * the distinct sync view ids for a referenced coId and deletes every link of a parent. Add deletes
 * an identical link before inserting, so repeated adds leave one row.
 */
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.Custom.InstanceReferenceViews.Dao;
using Zenralix.Interfaces.Components.DbManager;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.InstanceReferenceViews.Standard.Dao;

public class CustomInstanceReferenceViewDaoSqLiteNet : ICustomInstanceReferenceViewDao
{
    /// <summary>
    /// This must match the Table attribute on CustomInstanceReferenceViewDto.
    /// </summary>
    private const string TableName = "CustomInstanceReferenceViewTable";

    /// <summary>
    /// Column names come from nameof, so they follow the DTO property names SQLite-net uses as
    /// columns. "IS ?" acts like "=" for these non-null integer values.
    /// </summary>
    private const string SqlRequestForSyncIdsByRefCoId =
        "SELECT " + nameof(CustomInstanceReferenceViewDto.SyncViewId) +
        " FROM " + TableName +
        " WHERE " + nameof(CustomInstanceReferenceViewDto.RefCoId) + " IS ?";

    private const string SqlRequestForDeleteItemByIds =
        "DELETE FROM " + TableName +
        " WHERE " + nameof(CustomInstanceReferenceViewDto.ParentCoId) + " IS ?" +
        " AND " + nameof(CustomInstanceReferenceViewDto.RefCoId) + " IS ?" +
        " AND " + nameof(CustomInstanceReferenceViewDto.SyncViewId) + " IS ?";

    private const string SqlRequestForDeleteItemsByParentCoId =
        "DELETE FROM " + TableName + " WHERE " + nameof(CustomInstanceReferenceViewDto.ParentCoId) + " IS ?";

    private readonly IDbManager _dbManager;

    public CustomInstanceReferenceViewDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void Add(int parentCoId, int refCoId, int syncViewId)
    {
        // The table has no unique key, so this delete is what keeps at most one row per exact
        // link.
        RemoveItemBy(parentCoId, refCoId, syncViewId);

        _dbManager.Insert(new CustomInstanceReferenceViewDto(parentCoId, refCoId, syncViewId));
    }


    /// <inheritdoc />
    public void ClearTable()
    {
        _dbManager.ClearTable<CustomInstanceReferenceViewDto>();
    }

    public IList<int> GetList(int coId)
    {
        // Only SyncViewId is selected, so the other fields of the returned DTOs stay at defaults.
        // Distinct removes repeats when several parents link the same sync view.
        return _dbManager.Query<CustomInstanceReferenceViewDto>(SqlRequestForSyncIdsByRefCoId, coId)
            .Select(x => x.SyncViewId)
            .Distinct()
            .ToList();
    }

    public void RemoveAllForParent(int coId)
    {
        // The DELETE runs through Query, and the returned list is discarded.
        _dbManager.Query<CustomInstanceReferenceViewDto>(SqlRequestForDeleteItemsByParentCoId, coId);
    }

    private void RemoveItemBy(int parentCoId, int refCoId, int syncViewId)
    {
        _dbManager.Query<CustomInstanceReferenceViewDto>(SqlRequestForDeleteItemByIds, parentCoId, refCoId, syncViewId);
    }
}
