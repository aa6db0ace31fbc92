/*
 * SQLite row linking a parent coId to a referenced coId together with a sync view id.
 */
using Zenralix.Interfaces.Components.DbManager;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.InstanceReferenceViews.Standard.Dao;

[Table("CustomInstanceReferenceViewTable")]
public class CustomInstanceReferenceViewDto
{
    /// <summary>
    /// Both columns share the index named "PrKey", which makes one composite index ordered
    /// ParentCoId then RefCoId; it is not a primary key and is not unique.
    /// </summary>
    [Indexed(Name = "PrKey", Order = 1)] public int ParentCoId { get; set; }

    [Indexed(Name = "PrKey", Order = 2)] public int RefCoId { get; set; }

    public int SyncViewId { get; set; }


    public CustomInstanceReferenceViewDto()
    {
    }

    public CustomInstanceReferenceViewDto(int parentCoId, int refCoId, int syncViewId)

    {
        this.ParentCoId = parentCoId;
        this.RefCoId = refCoId;
        this.SyncViewId = syncViewId;
    }
}
