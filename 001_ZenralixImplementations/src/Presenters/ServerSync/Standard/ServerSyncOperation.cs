using Zenralix.Interfaces.Components.BaseComponents.BaseServices;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.CustomEventArgs;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation;
using Zenralix.Interfaces.Components.Services.CustomRecordSynchronisation;
using Zenralix.Interfaces.Components.Services.ResourcesSynchronisation;
using Zenralix.Interfaces.Presenters.TabBar;

namespace Zenralix.Implementations.Presenters.ServerSync.Standard;

/// <summary>
/// The state of the server sync as one value for the tab bar and the more menu: the states of the
/// resource, custom object and record sync services taken together. Running wins over a failure,
/// a failure over a finished sync.
/// </summary>
public class ServerSyncOperation : IServerSyncOperation
{
    private readonly IL10NProvider _l10NProvider;
    private readonly IBaseSynchronisationService[] _services;

    public ServerSyncOperation(IResourcesSynchronisationService resourcesSyncService,
        ICustomObjectSynchronisationServiceExtended coSyncService,
        ICustomRecordSynchronisationService recordSyncService,
        IL10NProvider l10NProvider)
    {
        _l10NProvider = l10NProvider;
        _services = [resourcesSyncService, coSyncService, recordSyncService];
        foreach (var service in _services)
        {
            service.StateChangedEvent += OnStateChangedEvent;
        }
    }

    public event EventHandler? StatesChangedEvent;

    /// <summary>
    /// "Synchronizing" while a sync runs, otherwise the time of the latest finished step
    /// (dd/MM/yyyy HH:mm), or "Not synchronized" when no step has finished yet.
    /// </summary>
    public string GetLastSyncTime()
    {
        var states = GetStates();
        if (states.Any(x => x.State == ServiceStateValue.InProgress))
        {
            return _l10NProvider.GetStringFor("synchronizing", "Synchronizing");
        }

        var completed = states.Where(x => x.State == ServiceStateValue.Completed).ToList();
        return completed.Count == 0
            ? _l10NProvider.GetStringFor("not_synchronized", "Not synchronized")
            : completed.Max(x => x.Date).ToString("dd/MM/yyyy HH:mm");
    }

    public ServiceStateValue GetStateValue()
    {
        var states = GetStates().Select(x => x.State).ToList();
        foreach (var value in new[] { ServiceStateValue.InProgress, ServiceStateValue.Error, ServiceStateValue.Completed })
        {
            if (states.Contains(value))
            {
                return value;
            }
        }

        return ServiceStateValue.Waiting;
    }

    /// <summary>
    /// The failed step with its message when the sync failed, otherwise the last sync time.
    /// </summary>
    public string GetMessage()
    {
        var states = GetStates();
        var failed = states.FirstOrDefault(x => x.State == ServiceStateValue.Error);
        if (failed == null || states.Any(x => x.State == ServiceStateValue.InProgress))
        {
            return GetLastSyncTime();
        }

        var resource = _l10NProvider.GetStringFor(failed.Resource.GetDescription(), failed.Resource.GetDescription());
        return string.IsNullOrEmpty(failed.Message)
            ? $"{resource}: {_l10NProvider.GetStringFor("sync_error", "sync error")}"
            : $"{resource}: {failed.Message}";
    }

    private List<ServiceState> GetStates()
    {
        // Copies, since the services replace their states from their own threads.
        return _services.SelectMany(x => x.States.ToList()).Where(x => x != null).ToList();
    }

    private void OnStateChangedEvent(object? sender, ServiceStatesArgs args)
    {
        StatesChangedEvent?.Invoke(this, EventArgs.Empty);
    }
}
