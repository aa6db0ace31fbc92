/*
 * SQLite row for one notification message. It is tied to a notification by Id, CoId and ViewId,
 * its enums are kept as strings and its records as JSON.
 */
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models.Dao;

[Table("NotificationMessagesTable")]
public class NotificationMessageDto : IUserDependencyDto
{
    /// <summary>
    /// The auto-incremented PrKey is the only key. Id is not unique, so many message rows can share
    /// one Id.
    /// </summary>
    [PrimaryKey]
    [AutoIncrement]
    [Unique]
    public int PrKey { get; set; }

    public string Id { get; set; }

    public int CoId { get; set; }

    public int ViewId { get; set; }

    public string Title { get; set; }

    public string Text { get; set; }

    public string Target { get; set; }

    public int RecordsCount { get; set; }

    public string Records { get; set; }

    public string Status { get; set; }

    public string Guid { get; set; }

    /// <inheritdoc />
    public int UserId { get; set; }

    public NotificationMessageDto()
    {
    }

    /// <summary>
    /// The id comes from the caller rather than from data.
    /// </summary>
    public NotificationMessageDto(string id, int coId, int viewId, NotificationMessage data)
    {
        Id = id;
        CoId = coId;
        ViewId = viewId;
        Title = data.Title;
        Text = data.Text;
        // Target and Status are stored as the strings GetDescription returns, not as enum numbers,
        // so reading them back needs the matching conversion.
        Target = data.Target.GetDescription();
        RecordsCount = data.RecordsCount;
        // The records list is serialized whole, next to the separately stored RecordsCount.
        Records = JsonConvert.SerializeObject(data.Records);
        Status = data.Status.GetDescription();
        Guid = data.Guid;
    }
}
