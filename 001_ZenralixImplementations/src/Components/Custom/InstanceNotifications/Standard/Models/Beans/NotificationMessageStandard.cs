/*
 * Builds a notification message bean from a stored message row, or from another message tied to a
 * given CoId and ViewId. In the stored row, the target and status are description strings and the
 * records are a JSON string. Each of these is turned back into its typed value.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models.Beans
{
    [DataContract]
    public class NotificationMessageStandard : NotificationMessage
    {
        /// <summary>
        /// Target and Status are looked up by their description strings. The records list is
        /// deserialized from JSON, while RecordsCount is copied as is and not derived from the
        /// records.
        /// </summary>
        public NotificationMessageStandard(NotificationMessageDto dto)
        {
            _title = dto.Title;
            _text = dto.Text;
            _target = dto.Target.GetValueFromDescription<NotificationInstanceTarget>();
            Status = dto.Status.GetValueFromDescription<NotificationStatus>();
            _count = dto.RecordsCount;
            _records = JsonConvert.DeserializeObject<IList<NotifiedInstance>>(dto.Records);
            _guid = dto.Guid;
            _coId = dto.CoId;
            _viewId = dto.ViewId;
        }

        /// <summary>
        /// Copies every field from the message except CoId and ViewId, which come from the
        /// arguments. This lets a message be tied to its parent notification.
        /// </summary>
        public NotificationMessageStandard(int coId, int viewId, NotificationMessage message)
        {
            _title = message.Title;
            _text = message.Text;
            _target = message.Target;
            Status = message.Status;
            _count = message.RecordsCount;
            _records = message.Records;
            _guid = message.Guid;
            _coId = coId;
            _viewId = viewId;
        }
    }
}
