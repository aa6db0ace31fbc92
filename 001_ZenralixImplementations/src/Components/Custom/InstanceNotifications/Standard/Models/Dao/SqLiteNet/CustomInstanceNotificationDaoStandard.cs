/*
 * Keeps notifications in two tables through IDbManager. Each notification has one row, and its
 * messages are stored there as JSON. Every message also gets its own row, keyed by the
 * notification Id with the message Guid. Writes go through Insert, which deletes any existing rows
 * for the same Id and then writes both tables again. Get and the GetList calls rebuild
 * notifications from the JSON on the notification row. GetMessage and CountBy read the message
 * table. Both SetReadFor overloads work by loading a notification, changing the status of its
 * messages, and calling Insert again, so both tables stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models.Beans;

namespace Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models.Dao.SqLiteNet
{
    public class CustomInstanceNotificationDaoStandard : ICustomInstanceNotificationDao
    {
        /// <summary>
        /// One logger is shared by all instances. Insert and the GetList calls use it to report
        /// exceptions they swallow.
        /// </summary>
        private static readonly IAppLogger Logger =
            LoggerFactoryWrapper.GetLogger<CustomInstanceNotificationDaoStandard>();

        private readonly IDbManager _dbManager;

        /// <summary>
        /// Used only by the parameterless GetList, which queries the table by name rather than by
        /// DTO type.
        /// </summary>
        private const string NotificationsTableName =
            "CustomInstanceNotificationsTable";

        private const string NotificationMessagesTableName =
            "NotificationMessagesTable";

        /// <summary>
        /// In SQLite, IS compares like = but also treats NULL as equal to NULL.
        /// </summary>
        private const string SqlRequestForRemovingNotificationById =
            "DELETE FROM CustomInstanceNotificationsTable WHERE Id IS ?";

        private const string SqlRequestForNotificationById =
            "SELECT * FROM CustomInstanceNotificationsTable WHERE Id IS ?";

        private const string SqlRequestForNotificationsByCoIdViewId =
            "SELECT * FROM CustomInstanceNotificationsTable WHERE CoId IS ? " +
            "AND ViewId IS ?";

        private const string SqlRequestForNotificationsByCoId =
            "SELECT * FROM CustomInstanceNotificationsTable WHERE CoId IS ?";

        /// <summary>
        /// The comparison is inclusive, so a row whose Time equals the argument also matches.
        /// </summary>
        private const string SqlRequestForNotificationByTime =
            "SELECT * FROM CustomInstanceNotificationsTable WHERE Time <= ?";

        private const string SqlRequestForRemovingNotificationsByCoId =
            "DELETE FROM CustomInstanceNotificationsTable WHERE CoId IS ?";

        private const string SqlRequestForRemovingNotificationMessagesById =
            "DELETE FROM NotificationMessagesTable WHERE Id IS ?";

        private const string SqlRequestForRemovingNotificationMessagesByCoId =
            "DELETE FROM NotificationMessagesTable WHERE CoId IS ?";

        private const string SqlRequestForNotificationMessagesByStatus =
            "SELECT * FROM NotificationMessagesTable WHERE Status IS ?";

        private const string SqlRequestForNotificationMessageByIds =
            "SELECT * FROM NotificationMessagesTable WHERE Id IS ? AND Guid IS ?";

        public CustomInstanceNotificationDaoStandard(IDbManager dbManager)
        {
            _dbManager = dbManager;
        }

        /// <summary>
        /// Empties both the notification table and the message table, each found by its DTO type.
        /// </summary>
        public void ClearTable()
        {
            _dbManager.ClearTable<CustomInstanceNotificationDto>();
            _dbManager.ClearTable<NotificationMessageDto>();
        }

        /// <summary>
        /// A null argument is ignored. Any exception is logged and not rethrown, so the caller is
        /// not told that the write failed.
        /// </summary>
        public void Insert(CustomInstanceNotification data)
        {
            try
            {
                if (data == null)
                {
                    return;
                }

                var dto = new CustomInstanceNotificationDto(data);
                var storedData = Get(dto.Id);
                // If a notification with this Id is already stored, its row and its message rows
                // are deleted first. The inserts below then replace it instead of adding a
                // duplicate.
                if (storedData != null)
                {
                    Remove(storedData.Id);
                    RemoveMessages(storedData.Id);
                }

                _dbManager.Insert(dto);
                // Each message becomes its own row, tagged with the notification's Id, CoId and
                // ViewId. GetMessage, CountBy and RemoveList search on these columns.
                foreach (var message in data.Messages)
                {
                    _dbManager.Insert(
                        new NotificationMessageDto(dto.Id, dto.CoId,
                            dto.ViewId, message));
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Insert throws " + exc.Message + " " + exc.StackTrace, exc);
            }
        }

        /// <summary>
        /// Returns the first row with this Id, or null if there is none. Its messages come from the
        /// JSON on the notification row, not from the message table. There is no try/catch here, so
        /// exceptions reach the caller.
        /// </summary>
        public CustomInstanceNotification Get(string id)
        {
            var list = _dbManager.Query<CustomInstanceNotificationDto>(SqlRequestForNotificationById,
                id);

            return list.Count == 0 ? null : new CustomInstanceNotificationStandard(list[0]);
        }

        /// <summary>
        /// Both CoId and ViewId must match. On an exception the error is logged and an empty list
        /// is returned.
        /// </summary>
        public IList<CustomInstanceNotification> GetList(int coId,
            int viewId)
        {
            try
            {
                return _dbManager
                    .Query<CustomInstanceNotificationDto>(SqlRequestForNotificationsByCoIdViewId, coId, viewId)
                    .Select(x => new CustomInstanceNotificationStandard(x))
                    .Cast<CustomInstanceNotification>().ToList();
            }
            catch (Exception exc)
            {
                Logger.Error($"Get notification with coId = {coId} and viewId = {viewId} " +
                             $"throws {exc.Message} {exc.StackTrace}", exc);
                return new List<CustomInstanceNotification>();
            }
        }

        /// <summary>
        /// Matches on CoId alone, across every ViewId. Exceptions are logged and give back an empty
        /// list.
        /// </summary>
        public IList<CustomInstanceNotification> GetList(int coId)
        {
            try
            {
                return _dbManager
                    .Query<CustomInstanceNotificationDto>(SqlRequestForNotificationsByCoId, coId)
                    .Select(x => new CustomInstanceNotificationStandard(x))
                    .Cast<CustomInstanceNotification>().ToList();
            }
            catch (Exception exc)
            {
                Logger.Error($"Get notifications list with coId = {coId} " +
                             $"throws {exc.Message} {exc.StackTrace}", exc);
                return new List<CustomInstanceNotification>();
            }
        }

        /// <summary>
        /// The DELETE statements are run through Query and their results are ignored. Both tables
        /// are cleared of rows with this CoId.
        /// </summary>
        public void RemoveList(int coId)
        {
            _dbManager.Query<CustomInstanceNotificationDto>(SqlRequestForRemovingNotificationsByCoId,
                coId);

            _dbManager.Query<NotificationMessageDto>(SqlRequestForRemovingNotificationMessagesByCoId,
                coId);
        }

        public void Remove(string id)
        {
            _dbManager.Query<CustomInstanceNotificationDto>(SqlRequestForRemovingNotificationById,
                id);

            RemoveMessages(id);
        }

        /// <summary>
        /// Counts message rows, not notifications, by comparing the Status column with the status's
        /// description string. For example, one notification holding three NotRead messages adds 3
        /// to CountBy(NotRead).
        /// </summary>
        public int CountBy(NotificationStatus status)
        {
            return _dbManager
                .Query<NotificationMessageDto>(SqlRequestForNotificationMessagesByStatus,
                    status.GetDescription()).Count;
        }

        /// <summary>
        /// The notification id is matched against the Id column and the message id against the Guid
        /// column. Returns null when no row matches.
        /// </summary>
        public NotificationMessage GetMessage(string notificationId, string messageId)
        {
            var list = _dbManager
                .Query<NotificationMessageDto>(SqlRequestForNotificationMessageByIds,
                    notificationId, messageId);

            return list.Count == 0 ? null : new NotificationMessageStandard(list[0]);
        }

        public IList<CustomInstanceNotification> GetList()
        {
            try
            {
                var resultList =
                    _dbManager.GetList(NotificationsTableName, true, "Time", false);
                // The first returned row is always skipped, so fewer than two rows gives an empty
                // list. For example, three rows give two notifications. Each remaining row is an
                // object array, read by the column constructor.
                return resultList.Count < 2
                    ? new List<CustomInstanceNotification>()
                    : resultList.Skip(1)
                        .Select(x => new CustomInstanceNotificationStandard(x))
                        .Cast<CustomInstanceNotification>().ToList();
            }
            catch (Exception exc)
            {
                Logger.Error("Get notifications list throws " + exc.Message + " " +
                             exc.StackTrace, exc);
                return new List<CustomInstanceNotification>();
            }
        }

        /// <summary>
        /// Returns false if the message row is missing or already Read. Otherwise the message's
        /// status is changed inside the notification's own JSON messages, and Insert rewrites both
        /// tables so the message row shows Read as well.
        /// </summary>
        public bool SetReadFor(string notificationId, string messageId)
        {
            var message = GetMessage(notificationId, messageId);
            if (message == null || message.Status.Equals(NotificationStatus.Read))
            {
                return false;
            }

            var notification = Get(notificationId);
            // The message is looked up again by Guid inside the notification, because changing the
            // row from GetMessage would not be saved. If the notification or the message is
            // missing, the result is false.
            var storedMessage = notification?.Messages
                .FirstOrDefault(x => Equals(x.Guid, messageId));
            if (storedMessage == null)
            {
                return false;
            }

            storedMessage.Status = NotificationStatus.Read;
            Insert(notification);
            return true;
        }

        /// <summary>
        /// Takes notification ids mapped to message Guids, and returns true if any message was
        /// changed. For example, {"n1": ["g1", "g2"]} with g1 NotRead and g2 Read marks g1 Read,
        /// calls Insert once for n1 and returns true.
        /// </summary>
        public bool SetReadFor(Dictionary<string, IList<string>> messagesIds)
        {
            var changed = false;
            foreach (var notificationId in messagesIds.Keys)
            {
                if (!messagesIds.TryGetValue(notificationId, out var messages))
                {
                    continue;
                }

                // Checks the message table first so a notification is loaded only when a listed
                // message is still NotRead. A missing message gives null, and Equals counts it as
                // no match.
                var needChanged = messages.Select(messageId => GetMessage(notificationId, messageId))
                    .Any(message => Equals(message?.Status,
                        NotificationStatus.NotRead));
                if (!needChanged)
                {
                    continue;
                }

                var notification = Get(notificationId);
                if (notification == null)
                {
                    continue;
                }

                // The flag is reused to record whether this notification's own messages changed.
                // Insert then runs at most once per notification.
                needChanged = false;
                foreach (var message in notification.Messages
                             .Where(message =>
                                 !message.Status.Equals(NotificationStatus.Read))
                             .Where(message => messages.Contains(message.Guid)))
                {
                    message.Status = NotificationStatus.Read;
                    needChanged = true;
                    changed = true;
                }

                if (needChanged)
                {
                    Insert(notification);
                }
            }

            return changed;
        }

        /// <summary>
        /// Each notification whose Time is at or before the given time is removed through Remove,
        /// which also deletes its message rows. For example, with time 100, rows with Time 50 and
        /// 100 go, while Time 101 stays.
        /// </summary>
        public void RemoveNotificationsBefore(long time)
        {
            var foundData = _dbManager.Query<CustomInstanceNotificationDto>(
                SqlRequestForNotificationByTime, time);
            if (foundData.Count == 0)
            {
                return;
            }

            foreach (var dto in foundData)
            {
                Remove(dto.Id);
            }
        }

        /// <summary>
        /// Deletes every message row whose Id column holds this notification id.
        /// </summary>
        private void RemoveMessages(string id)
        {
            _dbManager.Query<NotificationMessageDto>(SqlRequestForRemovingNotificationMessagesById,
                id);
        }
    }
}
