using System.Collections.Generic;
using Zenralix.Implementations.Components.ActivityEvents.Standard.Models.Beans;
using Zenralix.Implementations.Components.HashedLists.Standard;
using Zenralix.Interfaces.Components.ActivityEvents.Controllers;
using Zenralix.Interfaces.Components.ActivityEvents.Models;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.ActivityEvents.Standard.Controllers;

/// <summary>
/// The server's activity list (the kinds of work an event is for), synced through activities/hash
/// and activities.
/// </summary>
public class ActivityEventControllerStandard : HashedListControllerStandard<ActivityEvent, ActivityEventStandard>, IActivityEventController
{
    private readonly IActivityEventModel _model;

    /// <summary>
    /// The base class is given "activities", the name of this resource on the server.
    /// </summary>
    public ActivityEventControllerStandard(
        IActivityEventModel model,
        INetManager netManager,
        IRequestParamsData requestParamsData,
        IParserFactory parserFactory) : base("activities", netManager, requestParamsData, parserFactory)
    {
        _model = model;
    }

    protected override string StoredHash => _model.Hash;

    /// <summary>
    /// An empty stored list counts as nothing stored, even when a hash is kept.
    /// </summary>
    protected override bool HasStoredItems => _model.GetActivityEvents().Count > 0;

    public IList<ActivityEvent> GetActivityEvents()
    {
        return _model.GetActivityEvents();
    }

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public ActivityEvent GetActivityEventsBy(int id)
    {
        return _model.GetActivityEventBy(id);
    }

    public void SyncActivityEvents() => SyncInBackground();

    /// <summary>
    /// Null when the reply has no parsed hash.
    /// </summary>
    protected override string ParseHash(IReply reply) => reply.GetParsData<ActivityEventHash>()?.Hash;

    protected override void Store(IList<ActivityEvent> items, string hash)
    {
        // The list is written before the hash. If the write throws, the old hash stays.
        _model.SetActivityEvents(items);
        _model.Hash = hash;
    }
}
