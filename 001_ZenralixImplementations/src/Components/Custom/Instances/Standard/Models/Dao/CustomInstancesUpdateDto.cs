/*
 * Row form of a CustomInstancesUpdate, keyed by CoId, so the table holds at most one record per
 * CoId.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.DbManager;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;

[Table("CustomInstancesUpdatesTable")]
public class CustomInstancesUpdateDto : IUserDependencyDto
{
    [PrimaryKey, Unique]
    public int CoId { get; set; }

    public long Time { get; set; }

    public int Count { get; set; }

    public string Status { get; set; }
    public int UserId { get; set; }
    
    public CustomInstancesUpdateDto()
    {
    }

    public CustomInstancesUpdateDto(CustomInstancesUpdate data)
    {
        CoId = data.CoId;
        Time = data.Time;
        Count = data.Count;
        // Status is stored as compact JSON; UserId is not filled in from the bean.
        Status = JsonConvert.SerializeObject(data.Status, Formatting.None);
    }
}
