/*
 * Shows the presenter's server sync items in a list and keeps them current. On appearing, it gets
 * localization and the presenter from the container, sets the title, subscribes to the change
 * event and loads the items; on disappearing, it unsubscribes. Change events from any thread are
 * merged through an interlocked flag into a single main-thread refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System.Threading;
using Zenralix.Interfaces.DependencyInjection;
using Zenralix.Interfaces.Presenters.ServerSync;
using Zenralix.Interfaces.Presenters.ServerSync.Beans;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;

namespace Streamline.Presentation.UI.Pages;

public partial class ServerSyncPage : ContentPage
{
    private IServerSyncPresenter? _presenter;
    private IL10NProvider? _l10N;
    /// <summary>
    /// 0 means no refresh is queued and 1 means one is queued.
    /// </summary>
    private int _refreshPending; // interlocked guard — coalesces rapid event bursts

    private void RefreshItems()
    {
        if (_presenter is null) return;

        IList<ServerSyncItem> data = _presenter.GetItems();

        // Equal counts are treated as an unchanged structure, so rows are updated by index and a
        // reorder with the same count is applied in place.
        if (Items.Count == data.Count)
        {
            // In-place update.
            for (int i = 0; i < Items.Count; i++)
                Items[i].Apply(data[i]);
        }
        else
        {
            // Structure changed — full rebuild.
            Items.Clear();
            for (int i = 0; i < data.Count; i++)
                Items.Add(new ServerSyncItemViewModel(data[i], i < data.Count - 1));
        }
    }

    /// <summary>ServerSyncItems backing the CollectionView.</summary>
    public ObservableCollection<ServerSyncItemViewModel> Items { get; } = [];

    /// <summary>Heading shown in the app-bar title.</summary>
    public string PageTitle { get; private set; } = "Server sync";

    private static IDependencyInjection DiContainer => MauiProgram.Container;

    public ServerSyncPage()
    {
        InitializeComponent();
        BindingContext = this;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        _l10N ??= DiContainer?.Get<IL10NProvider>();
        PageTitle = _l10N?.GetStringFor("server_sync", "Server sync") ?? "Server sync";
        // The PageTitle setter raises no notification, so the change is announced here.
        OnPropertyChanged(nameof(PageTitle));

        _presenter ??= DiContainer?.Get<IServerSyncPresenter>();
        if (_presenter is null) return;

        // Unsubscribe first so the handler is never added twice.
        _presenter.StatesChangedEvent -= OnStatesChangedEvent;
        _presenter.StatesChangedEvent += OnStatesChangedEvent;
        RefreshItems();
    }

    protected override void OnDisappearing()
    {
        if (_presenter is not null)
            _presenter.StatesChangedEvent -= OnStatesChangedEvent;
        base.OnDisappearing();
    }

    private void OnStatesChangedEvent(object? sender, EventArgs e)
    {
        // Coalesce rapid-fire events into one main-thread dispatch.
        if (Interlocked.CompareExchange(ref _refreshPending, 1, 0) != 0) return;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // The flag is cleared before refreshing, so an event that arrives during the refresh
            // queues another pass instead of being lost.
            Interlocked.Exchange(ref _refreshPending, 0);
            RefreshItems();
        });
    }
}
