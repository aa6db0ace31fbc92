using System.Collections.Generic;
using Zenralix.Interfaces.Components.ActivityEvents.Models;
using Zenralix.Interfaces.Components.ActivityEvents.Models.Dao;

namespace Zenralix.Implementations.Components.ActivityEvents.Standard.Models;

/// <summary>
/// The server's activity list in the database, with its hash in the settings.
/// </summary>
public class ActivityEventModelStandard : IActivityEventModel
{
    private readonly IActivityEventDao _dao;
    private readonly IActivityEventConfig _config;
    /// <summary>
    /// One lock covers the reads and the clear-then-insert write. No read through this model sees
    /// the table part way through a refill.
    /// </summary>
    private readonly object _locker = new();

    public ActivityEventModelStandard(IActivityEventDao dao, IActivityEventConfig config)
    {
        _dao = dao;
        _config = config;
    }

    public string Hash
    {
        get => _config.ActivityEventHash;
        set => _config.ActivityEventHash = value;
    }

    public IList<ActivityEvent> GetActivityEvents()
    {
        lock (_locker)
        {
            return _dao.GetList();
        }
    }

    public IList<ActivityEvent> GetActivityEventsOffline()
    {
        lock (_locker)
        {
            return _dao.GetActivityEventsOffline();
        }
    }

    public void SetActivityEvents(IList<ActivityEvent> activityEvents)
    {
        lock (_locker)
        {
            // The whole table is replaced; an empty list leaves it empty.
            _dao.ClearTable();
            foreach (var activityEvent in activityEvents)
            {
                _dao.Insert(activityEvent);
            }
        }
    }

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public ActivityEvent GetActivityEventBy(int activityId)
    {
        lock (_locker)
        {
            return _dao.Get(activityId);
        }
    }
}
