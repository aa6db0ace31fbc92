/*
 * Maps a CustomInstance bean onto CustomInstancesTable for a given CoId. The dynamic params,
 * related parameters and status are flattened to compact JSON strings. The sync time comes from
 * the caller rather than from the bean.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;

[Table("CustomInstancesTable")]
public class CustomInstanceDto : IUserDependencyDto
{
    public int Id { get; set; }

    /// <summary>
    /// No property is marked as primary key. The index named PrKey spans CoId first and CiId second
    /// and is not declared unique.
    /// </summary>
    [Indexed(Name = "PrKey", Order = 2)]
    public int CiId { get; set; }

    [Indexed(Name = "PrKey", Order = 1)]
    public int CoId { get; set; }

    public string DynamicParams { get; set; }

    public string RelatedParameters { get; set; }

    public bool Inserted { get; set; }

    public string Status { get; set; }

    public string Message { get; set; }

    public long Time { get; set; }

    public long LastModificationTime { get; set; }

    public long LastSyncTime { get; set; }

    public int CreatedViewId { get; set; }

    public int InitialCiId { get; set; }

    public int ParentCoId { get; set; }

    public int ParentCiId { get; set; }

    public int ParentFieldId { get; set; }
    public int UserId { get; set; }

    public CustomInstanceDto()
    {
    }

    /// <summary>
    /// CoId comes from the argument, not from the bean, and UserId is left at its default.
    /// </summary>
    public CustomInstanceDto(int coId, CustomInstance data, long timeOfLastSync)
    {
        CiId = data.CiId;
        Id = data.Id;
        CoId = coId;
        DynamicParams = JsonConvert.SerializeObject(data.DynamicParams, Formatting.None);
        RelatedParameters = JsonConvert.SerializeObject(data.RelatedParameters, Formatting.None);
        Inserted = data.Inserted;
        Status = JsonConvert.SerializeObject(data.Status, Formatting.None);
        Message = data.Message;
        Time = data.Time;
        LastModificationTime = data.LastModificationTime;
        // The last-sync stamp comes from timeOfLastSync, so the same bean can be stored with
        // different sync times.
        LastSyncTime = timeOfLastSync;
        CreatedViewId = data.CreatedViewId;
        InitialCiId = data.InitialCiId;
        ParentCoId = data.ParentCoId;
        ParentCiId = data.ParentCiId;
        ParentFieldId = data.ParentFieldId;
    }
}
