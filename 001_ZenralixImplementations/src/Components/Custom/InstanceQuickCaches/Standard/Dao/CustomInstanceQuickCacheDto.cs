/*
 * SQLite row holding one coId and its id list, serialized as a JSON array string.
 */
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Beans;
using Zenralix.Interfaces.Components.DbManager;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.InstanceQuickCaches.Standard.Dao;

[Table("CustomInstanceQuickCacheTable")]
public class CustomInstanceQuickCacheDto
{
    /// <summary>
    /// CoId is the key, so there is one row per coId.
    /// </summary>
    [PrimaryKey]
    [Unique]
    public int CoId { get; set; }

    /// <summary>
    /// For example, the ids 4 and 7 are stored as the text "[4,7]".
    /// </summary>
    public string CiIds { get; set; }

    public CustomInstanceQuickCacheDto()
    {
    }

    public CustomInstanceQuickCacheDto(QuickCachingIdsData data)
    {
        CoId = data.CoId;
        CiIds = JsonConvert.SerializeObject(data.CiIds);
    }
}
