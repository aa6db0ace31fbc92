/*
 * Keeps one display item per sync resource from three sync services, seeded from their current
 * states in the constructor and updated whenever any of them raises StateChangedEvent. Each item
 * holds a converted status, a localized lowercase heading with the state's message appended when
 * present, and a details line that is either a timestamp or a "waiting for sync" text. Updates
 * replace items in place, so the list order set at construction holds. Listeners learn of changes
 * through StatesChangedEvent and read a copy of the list through GetItems.
 */
using Zenralix.Interfaces.Components.BaseComponents.BaseServices;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.CustomEventArgs;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation;
using Zenralix.Interfaces.Components.Services.CustomRecordSynchronisation;
using Zenralix.Interfaces.Components.Services.ResourcesSynchronisation;
using Zenralix.Interfaces.Presenters.ServerSync;
using Zenralix.Interfaces.Presenters.ServerSync.Beans;

namespace Zenralix.Implementations.Presenters.ServerSync.Standard;

public class ServerSyncPresenterStandard : IServerSyncPresenter
{
    private readonly IL10NProvider _l10NProvider;
    /// <summary>
    /// Items appear in service order (resources, custom objects, records), and the state-change
    /// handler keeps each item's position.
    /// </summary>
    private readonly IList<ServerSyncItem> _states = new List<ServerSyncItem>();

    public ServerSyncPresenterStandard(IResourcesSynchronisationService resourcesSyncService,
        ICustomObjectSynchronisationServiceExtended coSyncService,
        ICustomRecordSynchronisationService recordSyncService,
        IL10NProvider l10NProvider)
    {
        _l10NProvider = l10NProvider;

        resourcesSyncService.StateChangedEvent += OnStateChangedEvent;
        // All three services share one handler, which can tell them apart only by each state's
        // Resource.
        _states.AddUniqueRange(resourcesSyncService.States.Select(GetItemBy));

        coSyncService.StateChangedEvent += OnStateChangedEvent;
        _states.AddUniqueRange(coSyncService.States.Select(GetItemBy));

        recordSyncService.StateChangedEvent += OnStateChangedEvent;
        _states.AddUniqueRange(recordSyncService.States.Select(GetItemBy));
    }

    public event EventHandler? StatesChangedEvent;

    public IList<ServerSyncItem> GetItems()
    {
        // Returns a new list, so callers who modify it do not change the presenter's items.
        return _states.ToList();
    }

    private void OnStateChangedEvent(object? sender, ServiceStatesArgs args)
    {
        foreach (var state in args.Value.ToList())
        {
            // Matching is by Resource; a state whose resource was not present at construction gets
            // index -1 and is ignored, so no new items are added later.
            var index = _states.ToList().FindIndex(x => x.Resource.Equals(state.Resource));
            if (index >= 0 && index < _states.Count)
            {
                _states.RemoveAt(index);
                // Removing and inserting at the same index keeps the item's position in the list.
                _states.Insert(index, GetItemBy(state));
            }
        }

        // Raised once per batch, even when no state in it matched an item.
        RaiseStatesChangedEvent();
    }

    private ServerSyncItem GetItemBy(ServiceState state)
    {
        return new ServerSyncItem(state.Resource, ConvertStatus(state.State), GetHeading(state), GetDetails(state));
    }

    private ServerSyncStatus ConvertStatus(ServiceStateValue state)
    {
        // None shows as SYNCHRONIZED; any value outside the three handled cases throws
        // ArgumentOutOfRangeException.
        return state switch
        {
            ServiceStateValue.Synchronized or ServiceStateValue.None => ServerSyncStatus.SYNCHRONIZED,
            ServiceStateValue.Synchronizing => ServerSyncStatus.SYNCHRONIZING,
            ServiceStateValue.Changed => ServerSyncStatus.CHANGED,
            _ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
        };
    }

    private string GetHeading(ServiceState state)
    {
        if (string.IsNullOrEmpty(state.Message))
        {
            // The resource description is both the localization key and its fallback, and the
            // result is lowercased.
            return _l10NProvider.GetStringFor(state.Resource.GetDescription(), state.Resource.GetDescription())
                .ToLower();
        }

        // With heading "records" and message "3 pending", the result is "records:3 pending"; only
        // the localized part is lowercased and no space follows the colon.
        return _l10NProvider.GetStringFor(state.Resource.GetDescription(), state.Resource.GetDescription()).ToLower() +
               ":" + state.Message;
    }

    private string GetDetails(ServiceState state)
    {
        // Synchronizing and Changed states show the state's Date as day/month/year with 24-hour
        // time; Synchronized and None show the localized waiting text.
        if (state.State is not (ServiceStateValue.Synchronized or ServiceStateValue.None))
        {
            return state.Date.ToString("dd/MM/yyyy HH:mm");
        }

        return _l10NProvider.GetStringFor("waiting_for_sync", "waiting for sync");
    }

    private void RaiseStatesChangedEvent()
    {
        StatesChangedEvent?.Invoke(this, EventArgs.Empty);
    }
}
