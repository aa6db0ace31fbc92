/*
 * SQLite row for one notification, keyed by its Id, with its message list stored as a single JSON
 * string made by Newtonsoft.Json.
 */
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;
using Zenralix.Interfaces.Components.DbManager;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models.Dao;

[Table("CustomInstanceNotificationsTable")]
public class CustomInstanceNotificationDto : IUserDependencyDto
{
    [PrimaryKey] public string Id { get; set; }

    public int CoId { get; set; }

    public int ViewId { get; set; }

    public long Time { get; set; }

    /// <summary>
    /// JSON of the notification's Messages; readers must deserialize it.
    /// </summary>
    public string Messages { get; set; }

    /// <inheritdoc />
    public int UserId { get; set; }

    /// <summary>
    /// SQLite-net uses this parameterless constructor when it builds rows.
    /// </summary>
    public CustomInstanceNotificationDto()
    {
    }

    /// <summary>
    /// UserId is not set here and keeps its default of 0.
    /// </summary>
    public CustomInstanceNotificationDto(CustomInstanceNotification data)
    {
        Id = data.Id;
        CoId = data.CoId;
        ViewId = data.ViewId;
        Time = data.Time;
        Messages = JsonConvert.SerializeObject(data.Messages);
    }
}
