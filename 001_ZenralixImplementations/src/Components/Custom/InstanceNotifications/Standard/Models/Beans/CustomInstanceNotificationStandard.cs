/*
 * Converts notification data from three sources into one notification bean: an existing
 * notification given a new time, a stored DTO whose messages are a JSON string, or a raw row of
 * column values. Both stored forms turn their messages back into objects by deserializing JSON.
 */
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models.Beans
{
    [DataContract]
    public class CustomInstanceNotificationStandard : CustomInstanceNotification
    {
        public CustomInstanceNotificationStandard()
        {
        }

        /// <summary>
        /// Takes id, CoId, ViewId and messages from an existing notification but swaps in the given
        /// time. The messages are gathered into a new list with ToList.
        /// </summary>
        public CustomInstanceNotificationStandard(CustomInstanceNotification item,
            long time)
        {
            _id = item.Id;
            _coId = item.CoId;
            _viewId = item.ViewId;
            _messages = item.Messages.ToList();
            _time = time;
        }

        public CustomInstanceNotificationStandard(
            CustomInstanceNotificationDto item)
        {
            _id = item.Id;
            _coId = item.CoId;
            _viewId = item.ViewId;
            // The DTO keeps the messages as one JSON string, which is turned back into a message
            // list here.
            _messages =
                JsonConvert.DeserializeObject<IList<NotificationMessage>>(
                    item.Messages);
            _time = item.Time;
        }

        /// <summary>
        /// The row must give its values in this order: Id, CoId, ViewId, Time, then the messages
        /// JSON. The DAO's parameterless GetList passes each row after the first one.
        /// </summary>
        public CustomInstanceNotificationStandard(object[] columns)
        {
            _id = columns[0].ToString();
            _coId = columns[1].ToString().ToNumeric();
            _viewId = columns[2].ToString().ToNumeric();
            _time = columns[3].ToString().ToLong();
            _messages =
                JsonConvert.DeserializeObject<IList<NotificationMessage>>(
                    columns[4].ToString());
        }
    }
}
