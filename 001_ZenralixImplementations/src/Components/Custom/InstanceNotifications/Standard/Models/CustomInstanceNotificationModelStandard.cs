/*
 * Stores and queries custom instance notifications through the DAO. New notifications get the
 * server time in whole seconds, and old ones are purged by an age given in ticks. Marking records
 * as read works on whole objects: each notification for a coId and viewId pair is loaded, its
 * message records are changed in memory, and the notification is passed back to Insert. Lookups,
 * counts and removals by id or coId go straight to the DAO.
 */
using System.Collections.Generic;
using System.Linq;
using Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Dao;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models;

public class CustomInstanceNotificationModelStandard : ICustomInstanceNotificationModel, ICustomInstanceNotificationModelReadOnly
{
    /// <summary>
    /// DateTime ticks are 100 ns, so dividing by 10,000,000 gives whole seconds; for example,
    /// 638,000,000,000,000,000 ticks becomes 63,800,000,000 seconds.
    /// </summary>
    private const int TicsDenominator = 10000000;

    private readonly ICustomInstanceNotificationDao _dao;
    private readonly IServerTimeProviderReadOnly _serverTimeProvider;

    public CustomInstanceNotificationModelStandard(ICustomInstanceNotificationDao dao,
        IServerTimeProviderReadOnly serverTimeProvider)
    {
        _dao = dao;
        _serverTimeProvider = serverTimeProvider;
    }

    public void SetInstanceNotifications(IList<CustomInstanceNotification> notifications)
    {
        // The time is read once before the loop, so every notification in one batch gets the same
        // timestamp.
        long serverTime = _serverTimeProvider.CurrentTime.Ticks / TicsDenominator;
        foreach (var item in notifications)
        {
            AddNotification(new CustomInstanceNotificationStandard(item, serverTime));
        }
    }

    public void SetReadNotifiedInstancesBy(int coId, int viewId)
    {
        var items = _dao.GetList(coId, viewId);
        foreach (var item in items)
        {
            foreach (var message in item.Messages)
            {
                foreach (var record in message.Records)
                {
                    // Every record of every message is marked read, whatever its id.
                    record.Status = NotificationStatus.Read;
                }
            }

            // Each loaded notification is written back, even if it had no records to change.
            _dao.Insert(item);
        }
    }

    public void SetReadNotifiedInstanceBy(int coId, int viewId, int ciId)
    {
        var items = _dao.GetList(coId, viewId);
        foreach (var item in items)
        {
            foreach (var message in item.Messages)
            {
                // Only records whose Id equals ciId change, but all notifications in the list are
                // still written back.
                foreach (var record in message.Records.Where(x => x.Id == ciId))
                {
                    record.Status = NotificationStatus.Read;
                }
            }

            _dao.Insert(item);
        }
    }

    public void RemoveInstanceNotifications(int coId)
    {
        _dao.RemoveList(coId);
    }

    public bool SetReadFor(string notificationId, string messageId)
    {
        return _dao.SetReadFor(notificationId, messageId);
    }

    public bool SetReadFor(Dictionary<string, IList<string>> messagesIds)
    {
        return _dao.SetReadFor(messagesIds);
    }

    public void RemoveOldNotifications(long ticks)
    {
        // The ticks are an age to subtract from now, and the cutoff is then turned into seconds,
        // the same unit SetInstanceNotifications stores; one day, 864,000,000,000 ticks, gives a
        // cutoff 86,400 seconds before now.
        long time = (_serverTimeProvider.CurrentTime.AddTicks(-ticks)).Ticks / TicsDenominator;
        RemoveNotificationsBefore(time);
    }

    public IList<CustomInstanceNotification> GetInstanceNotificationsBy(int coId, int viewId)
    {
        return _dao.GetList(coId, viewId);
    }

    public IList<CustomInstanceNotification> GetInstanceNotificationsBy(int coId)
    {
        return _dao.GetList(coId);
    }

    public NotificationMessage GetNotificationMessageBy(string notificationId, string messageId)
    {
        return _dao.GetMessage(notificationId, messageId);
    }

    /// <summary>
    /// Each id is looked up on its own, and ids with no notification are dropped. The result keeps
    /// the input order and may be shorter than the input.
    /// </summary>
    public IList<CustomInstanceNotification> GetInstanceNotificationsBy(IList<string> notificationIds)
    {
        return notificationIds
            .Select(x => _dao.Get(x))
            .Where(item => item != null)
            .ToList();
    }

    public IList<CustomInstanceNotification> GetNotifications()
    {
        return _dao.GetList();
    }

    public int GetUnreadNotificationsCount()
    {
        return _dao.CountBy(NotificationStatus.Unread);
    }

    private void AddNotification(CustomInstanceNotification notification)
    {
        _dao.Insert(notification);
    }

    private void RemoveNotificationsBefore(long time)
    {
        _dao.RemoveNotificationsBefore(time);
    }
}
