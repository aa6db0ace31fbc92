/*
 * Maps a view to one row of CustomInstanceViewsTable for sqlite-net. PrKey is an auto-increment
 * key, so one view Id can appear in several rows that differ by object, conditions, parents, query
 * or type. Enums and the group list are kept as JSON text and parsed back by the model's row
 * constructor.
 */
using Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;
using Zenralix.Interfaces.Components.DbManager;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models.Dao;

[Table("CustomInstanceViewsTable")]
public class CustomInstanceViewDto : IUserDependencyDto
{
    [PrimaryKey, AutoIncrement, Unique]
    public int PrKey { get; set; }
    public int Id { get; set; }
    public int CoId { get; set; }
    public string? Conditions { get; set; }
    public int ParentCoId { get; set; }
    public int ParentCiId { get; set; }
    public int ParentFieldId { get; set; }
    public int Count { get; set; }
    public long Hash { get; set; }
    public string? ListGroups { get; set; }
    public bool Reliable { get; set; }
    public string? ViewType { get; set; }
    public long LastSyncTime { get; set; }
    public string? Status { get; set; }
    public int UserId { get; set; }
    public string? Query { get; set; }
    public CustomInstanceViewDto()
    {
    }
    /// <summary>
    /// Arguments win over the view's own values; null falls back to the view and then to empty, so
    /// stored conditions and query are never null, which the DAO's IS lookups rely on.
    /// </summary>
    public CustomInstanceViewDto(CustomInstanceViewStandard data, int coId, string? conditions, string query, long timeOfLastSync)
    {
        Id = data.Id;
        CoId = coId;
        Conditions = conditions ?? data.Conditions ?? string.Empty;
        Count = data.Count;
        LastSyncTime = timeOfLastSync;
        // The view's own status is not read; every new row gets this status.
        Status = JsonConvert.SerializeObject(InstanceViewStatuses.HaveAllInstanceOrUpdated);
        Hash = data.Hash;
        ListGroups = JsonConvert.SerializeObject(data.ListGroups);
        Reliable = data.IsReliable;
        ViewType = JsonConvert.SerializeObject(data.ViewType);
        ParentCiId = data.ParentCiId;
        ParentCoId = data.ParentCoId;
        ParentFieldId = data.ParentFieldId;
        Query = query ?? data.Query ?? string.Empty;
    }
}
