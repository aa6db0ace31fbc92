using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Streamline.Messages;
using Streamline.Presentation.Services;
using Streamline.Presentation.UI.Controls;
using Streamline.Presentation.UI.ViewModels.Beans;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.Notification.Beans;
using Zenralix.Interfaces.Components.Services.Notification.EventsArgs;
using Zenralix.Interfaces.DependencyInjection;
using Zenralix.Interfaces.Presenters.NotificationPanel;

namespace Streamline.Presentation.UI.ViewModels;

/// <summary>
/// The notifications page: the stored notifications newest first (unread ones dark), shown at once
/// from the local store and then refreshed from the server; pull or the title bar action refreshes
/// again. Selecting one marks it read and opens the form, map or view it points at.
/// </summary>
public partial class NotificationsViewModel : ObservableObject
{
    private const int RefreshActionId = 1;
    private const string GridRoute = "GridViewPage";
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<NotificationsViewModel>();

    private readonly INotificationPanelPresenter _presenter;
    private readonly IL10NProvider _l10NProvider;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotLoading))]
    private bool _isLoading = true;

    [ObservableProperty] private bool _isRefreshing;

    [ObservableProperty] private NotificationItemViewModel _selectedNotification;

    [ObservableProperty] private bool _isEmptyMessageVisible;

    [ObservableProperty] private string _emptyMessage = string.Empty;

    public NotificationsViewModel()
    {
        IDependencyInjection container = MauiProgram.Container;
        _presenter = container.Get<INotificationPanelPresenter>();
        _l10NProvider = container.Get<IL10NProvider>();
        ToolbarActions =
        [
            new NavigationActionItem { Id = RefreshActionId, Icon = "ic_refresh.png", Title = _l10NProvider.GetStringFor("refresh", "Refresh") }
        ];
        ToolbarActionTappedCommand = new RelayCommand<int>(OnToolbarActionTapped);
    }

    public string TitleText => _l10NProvider.GetStringFor("notifications", "Notifications");

    public IReadOnlyList<NavigationActionItem> ToolbarActions { get; }

    public ICommand ToolbarActionTappedCommand { get; }

    public bool IsNotLoading => !IsLoading;

    public IReadOnlyList<SkeletonRow> SkeletonItems { get; } =
        Enumerable.Range(0, 8).Select(i => new SkeletonRow(120 + i % 3 * 40, 180 + i % 2 * 60)).ToList();

    public ObservableCollection<NotificationItemViewModel> Notifications { get; } = [];

    /// <summary>
    /// Takes the presenter's callbacks and events (a shared presenter: the page shown last owns
    /// them), shows the stored list and asks the server for new notifications.
    /// </summary>
    public void OnAppearing()
    {
        _presenter.ShowSpinner = _ => MainThread.BeginInvokeOnMainThread(() => IsRefreshing = true);
        _presenter.HideSpinner = () => MainThread.BeginInvokeOnMainThread(() =>
        {
            IsRefreshing = false;
            IsLoading = false;
        });
        _presenter.ShowEmptyTableMessage = message => MainThread.BeginInvokeOnMainThread(() =>
        {
            EmptyMessage = message;
            IsEmptyMessageVisible = true;
        });
        _presenter.HideEmptyTableMessage = () => MainThread.BeginInvokeOnMainThread(() => IsEmptyMessageVisible = false);
        SetNavigation(_presenter);
        _presenter.NewDataEvent -= OnNewData;
        _presenter.NewDataEvent += OnNewData;

        Task.Run(() =>
        {
            try
            {
                var items = _presenter.RequestToBuildData();
                MainThread.BeginInvokeOnMainThread(() => Fill(items));
                _presenter.RequestNewData();
            }
            catch (Exception e)
            {
                Logger.Error($"Loading notifications failed: {e.Message}", e);
            }
        });
    }

    public void OnDisappearing()
    {
        _presenter.NewDataEvent -= OnNewData;
    }

    [RelayCommand]
    private void Refresh()
    {
        IsRefreshing = true;
        _presenter.RequestNewData();
    }

    /// <summary>
    /// The row is shown read at once; the presenter marks it read and opens its target off the main
    /// thread, since that reads the store. The selection is cleared so the row can be tapped again.
    /// </summary>
    [RelayCommand]
    private void NotificationSelected()
    {
        var item = SelectedNotification;
        if (item == null)
            return;

        SelectedNotification = null;
        item.Unread = false;
        Task.Run(() =>
        {
            try
            {
                _presenter.OnNotificationSelected(item.NotificationId, item.MessageId);
            }
            catch (Exception e)
            {
                Logger.Error($"Opening notification {item.NotificationId} failed: {e.Message}", e);
            }
        });
    }

    /// <summary>
    /// Where a selected notification leads, for this page and the in-app drop-down alike: a
    /// record's form or a map view through the app's messages, a view by its grid route; the
    /// presenter's messages come up as toasts.
    /// </summary>
    internal static void SetNavigation(INotificationPanelPresenter presenter)
    {
        presenter.ShowMessage = message => ToastService.ShowInfoAsync(message);
        presenter.OpenForm = (coId, viewId, ciId) => WeakReferenceMessenger.Default.Send(new OpenFormMessage(coId, ciId, viewId, null));
        presenter.OpenMap = (coId, viewId) =>
            WeakReferenceMessenger.Default.Send(new OpenMapViewMessage(coId, viewId, string.Empty, string.Empty, string.Empty, 0, FormModes.View));
        presenter.OpenView = (coId, viewId) => MainThread.BeginInvokeOnMainThread(() =>
            Shell.Current?.GoToAsync($"{GridRoute}?coId={coId}&viewId={viewId}"));
    }

    private void OnToolbarActionTapped(int actionId)
    {
        if (actionId == RefreshActionId)
            Refresh();
    }

    private void OnNewData(object sender, CustomLocalNotificationItemsArgs args)
    {
        var items = args.Value;
        MainThread.BeginInvokeOnMainThread(() => Fill(items));
    }

    private void Fill(IList<CustomLocalNotificationItem> items)
    {
        Notifications.Clear();
        foreach (var item in items)
        {
            Notifications.Add(new NotificationItemViewModel(item) { FormattedTime = FormatTime(item.Time) });
        }

        IsLoading = false;
    }

    /// <summary>
    /// Today's notifications show their time, older ones their date.
    /// </summary>
    internal static string FormatTime(DateTime time) =>
        time.Date == DateTime.Today
            ? time.ToString("HH:mm", CultureInfo.CurrentCulture)
            : time.ToString("dd/MM/yyyy", CultureInfo.CurrentCulture);
}
