/*
 * Shows a user header and a list of menu items taken from a presenter that is resolved from the DI
 * container, with the page as its own binding context. OnAppearing resolves the presenter,
 * subscribes to presenter and connectivity events, requests a load and pulls the current state.
 * OnDisappearing unsubscribes and discards the timer. Presenter updates are merged into one
 * main-thread refresh and applied only when a hash of the item fields changes. A single 70 ms
 * timer drives both the online status pulse and the icon rotation.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.DependencyInjection;
using Zenralix.Interfaces.Presenters.MoreMenu;
using Zenralix.Interfaces.Presenters.MoreMenu.Beans;

namespace Streamline.Presentation.UI.Pages;

public partial class MoreMenuPage : ContentPage
{
    private IMoreMenuPresenter? _presenter;
    private IAuthorizationService? _authorizationService;
    private IL10NProvider? _l10N;
    /// <summary>
    /// Set to 1 through Interlocked while a main-thread refresh is queued, so a burst of
    /// SourceUpdatedEvent raises posts at most one pending refresh.
    /// </summary>
    private int _refreshPending;
    /// <summary>
    /// Set to 1 while a Shell navigation is in flight; taps that arrive during it are dropped.
    /// </summary>
    private int _navigationPending;

    private string _userDisplayName = "...";
    private string _userInitials = "?";
    private string _userStatusText = "Offline";
    private Color _userStatusColor = Color.FromArgb("#EF4444");
    private double _userStatusScale = 1d;
    private double _userStatusOpacity = 1d;
    private double _statusPulsePhase;
    private bool _isOnline;
    private IDispatcherTimer? _spinTimer;
    /// <summary>
    /// Hash string of the item list last applied, as built by BuildItemsSignature.
    /// </summary>
    private string _lastItemsSignature = string.Empty;
    private List<MoreMenuItemViewModel> _items = [];

    /// <summary>
    /// May be null, so every lookup through it uses the null-conditional operator.
    /// </summary>
    private static IDependencyInjection? DiContainer => MauiProgram.Container;

    public List<MoreMenuItemViewModel> Items
    {
        get => _items;
        private set
        {
            _items = value;
            OnPropertyChanged(nameof(Items));
        }
    }

    public ICommand ItemTappedCommand { get; }

    public string UserDisplayName
    {
        get => _userDisplayName;
        private set
        {
            if (_userDisplayName == value)
            {
                return;
            }

            _userDisplayName = value;
            OnPropertyChanged(nameof(UserDisplayName));
        }
    }

    public string UserInitials
    {
        get => _userInitials;
        private set
        {
            if (_userInitials == value)
            {
                return;
            }

            _userInitials = value;
            OnPropertyChanged(nameof(UserInitials));
        }
    }

    public string UserStatusText
    {
        get => _userStatusText;
        private set
        {
            if (_userStatusText == value)
            {
                return;
            }

            _userStatusText = value;
            OnPropertyChanged(nameof(UserStatusText));
        }
    }

    public Color UserStatusColor
    {
        get => _userStatusColor;
        private set
        {
            if (_userStatusColor == value)
            {
                return;
            }

            _userStatusColor = value;
            OnPropertyChanged(nameof(UserStatusColor));
        }
    }

    public double UserStatusScale
    {
        get => _userStatusScale;
        private set
        {
            // Changes smaller than 0.01 are skipped to avoid bindings updates too small to see;
            // near the crest of the pulse one tick can move the scale by less than that.
            if (Math.Abs(_userStatusScale - value) < 0.01)
            {
                return;
            }

            _userStatusScale = value;
            OnPropertyChanged(nameof(UserStatusScale));
        }
    }

    public double UserStatusOpacity
    {
        get => _userStatusOpacity;
        private set
        {
            if (Math.Abs(_userStatusOpacity - value) < 0.01)
            {
                return;
            }

            _userStatusOpacity = value;
            OnPropertyChanged(nameof(UserStatusOpacity));
        }
    }

    public MoreMenuPage()
    {
        InitializeComponent();

        _l10N ??= DiContainer?.Get<IL10NProvider>();
        Title = _l10N?.GetStringFor("more", "More") ?? "More";

        ItemTappedCommand = new Command<MoreMenuItemViewModel>(async item => await OnItemTappedAsync(item));

        BindingContext = this;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Resolved lazily on each appearance until found; without a presenter the page keeps its
        // defaults and sets up neither the timer nor any subscriptions.
        _presenter ??= DiContainer?.Get<IMoreMenuPresenter>();
        if (_presenter is null)
        {
            return;
        }

        // Recreated here because OnDisappearing disposes the timer and sets it to null.
        _spinTimer ??= Dispatcher.CreateTimer();
        _spinTimer.Interval = TimeSpan.FromMilliseconds(70);
        // Removing before adding keeps one handler from this page attached when OnAppearing runs
        // repeatedly.
        _spinTimer.Tick -= OnSpinTimerTick;
        _spinTimer.Tick += OnSpinTimerTick;

        _presenter.SourceUpdatedEvent -= OnSourceUpdated;
        _presenter.SourceUpdatedEvent += OnSourceUpdated;

        Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        Connectivity.ConnectivityChanged += OnConnectivityChanged;

        // The refresh right after RequestLoad shows whatever the presenter holds now; later
        // results arrive through SourceUpdatedEvent.
        _presenter.RequestLoad();
        RefreshFromPresenter();
        UpdateConnectivityState();
        UpdateAnimationTimerState();
    }

    protected override void OnDisappearing()
    {
        if (_presenter is not null)
        {
            _presenter.SourceUpdatedEvent -= OnSourceUpdated;
        }

        Connectivity.ConnectivityChanged -= OnConnectivityChanged;

        if (_spinTimer is not null)
        {
            // Stopped, disposed if disposable, then set to null so the next appearance starts with
            // a new timer.
            _spinTimer.Stop();
            (_spinTimer as IDisposable)?.Dispose();
            _spinTimer = null;
        }

        base.OnDisappearing();
    }

    private void OnSourceUpdated(object? sender, EventArgs e)
    {
        // Only the caller that flips the flag from 0 to 1 posts. The flag is reset before
        // refreshing, so an update that arrives during the refresh queues another pass.
        if (Interlocked.CompareExchange(ref _refreshPending, 1, 0) != 0)
        {
            return;
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            Interlocked.Exchange(ref _refreshPending, 0);
            RefreshFromPresenter();
        });
    }

    private void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        // Connectivity events can arrive off the UI thread, so bound properties and the timer are
        // changed on the main thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            UpdateConnectivityState();
            UpdateAnimationTimerState();
        });
    }

    private void RefreshFromPresenter()
    {
        if (_presenter is null)
        {
            return;
        }

        MoreMenuUserInfo userInfo = _presenter.GetUserInfo();
        // A null or empty display name keeps the previous value, which starts as "...". Initials
        // are assigned whatever they are.
        if (!string.IsNullOrEmpty(userInfo.DisplayName))
        {
            UserDisplayName = userInfo.DisplayName;
        }

        UserInitials = userInfo.Initials;

        IReadOnlyList<MoreMenuItemInfo> presenterItems = _presenter.GetItems();
        string signature = BuildItemsSignature(presenterItems);
        if (signature != _lastItemsSignature)
        {
            ApplyItemsSnapshot(presenterItems);
            _lastItemsSignature = signature;
        }

        // A changed item set can add or remove spinning icons, so the timer state is checked
        // again.
        UpdateAnimationTimerState();
    }

    /// <summary>
    /// Folds six display fields of every item, in order, into one HashCode. HashCode is seeded per
    /// process, so the signature is only comparable within the same run.
    /// </summary>
    private static string BuildItemsSignature(IReadOnlyList<MoreMenuItemInfo> items)
    {
        HashCode hash = new();
        foreach (MoreMenuItemInfo item in items)
        {
            hash.Add(item.Heading);
            hash.Add(item.Subheading);
            hash.Add(item.Badge);
            hash.Add(item.IconName);
            hash.Add(item.IconBackgroundColorHex);
            hash.Add(item.ShouldSpinIcon);
        }

        return hash.ToHashCode().ToString();
    }

    private void ApplyItemsSnapshot(IReadOnlyList<MoreMenuItemInfo> presenterItems)
    {
        // View models are reused only when the counts match and each existing one accepts its
        // positional counterpart through CanReuse.
        bool canReuse = Items.Count == presenterItems.Count;
        if (canReuse)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (!Items[i].CanReuse(presenterItems[i]))
                {
                    canReuse = false;
                    break;
                }
            }
        }

        if (canReuse)
        {
            for (int i = 0; i < presenterItems.Count; i++)
            {
                // Updates happen in place on the same list, so Items raises no change. The flag is
                // true for all but the last item; with 3 items it is true, true, false.
                Items[i].Apply(presenterItems[i], i < presenterItems.Count - 1);
            }

            return;
        }

        // Any mismatch builds a new list and assigns it through the setter, which notifies that
        // the whole list changed.
        List<MoreMenuItemViewModel> rebuilt = new(presenterItems.Count);
        for (int i = 0; i < presenterItems.Count; i++)
        {
            rebuilt.Add(new MoreMenuItemViewModel(presenterItems[i], i < presenterItems.Count - 1));
        }

        Items = rebuilt;
    }

    private void UpdateConnectivityState()
    {
        NetworkAccess access = Connectivity.Current.NetworkAccess;
        // Only Internet and ConstrainedInternet count as online; any other access level shows
        // Offline.
        _isOnline = access is NetworkAccess.Internet or NetworkAccess.ConstrainedInternet;
        UserStatusText = _isOnline ? "Online" : "Offline";
        UserStatusColor = Color.FromArgb(_isOnline ? "#16A34A" : "#EF4444");

        // When offline, the pulse is reset so the indicator rests at full size and opacity.
        if (!_isOnline)
        {
            _statusPulsePhase = 0;
            UserStatusScale = 1;
            UserStatusOpacity = 1;
        }
    }

    private void UpdateAnimationTimerState()
    {
        if (_spinTimer is null)
        {
            return;
        }

        // The timer runs while online, for the pulse, or while any item spins; otherwise it stops.
        bool hasSpinningItem = Items.Any(item => item.ShouldSpinIcon);
        if (_isOnline || hasSpinningItem)
        {
            _spinTimer.Start();
        }
        else
        {
            _spinTimer.Stop();
        }
    }

    private void OnSpinTimerTick(object? sender, EventArgs e)
    {
        if (_isOnline)
        {
            // The phase grows 0.35 rad per tick, so one pulse is about 18 ticks, roughly 1.26 s.
            // The wave runs from 0 to 1, giving a scale of 1 to 1.18 and an opacity of 0.7 to 1.
            // For example, at phase π/2 the wave is 1, so the scale is 1.18 and the opacity is 1.
            _statusPulsePhase += 0.35;
            double wave = ((Math.Sin(_statusPulsePhase) + 1) * 0.5);
            UserStatusScale = 1 + (wave * 0.18);
            UserStatusOpacity = 0.7 + (wave * 0.3);
        }

        foreach (MoreMenuItemViewModel item in Items.Where(i => i.ShouldSpinIcon))
        {
            // At 18 degrees per tick, one full turn takes 20 ticks, about 1.4 s; the modulo keeps
            // the angle between 0 and 359.
            item.IconRotation = (item.IconRotation + 18) % 360;
        }
    }

    private async Task OnItemTappedAsync(MoreMenuItemViewModel? item)
    {
        // A null item or a null route is ignored.
        if (item?.Route is not { } route)
        {
            return;
        }

        // The "logout" route never navigates and bypasses the navigation flag.
        if (route == "logout")
        {
            await HandleLogoutAsync();
            return;
        }

        if (Interlocked.CompareExchange(ref _navigationPending, 1, 0) != 0)
        {
            return;
        }

        try
        {
            await Shell.Current.GoToAsync(route);
        }
        finally
        {
            // The finally block clears the flag even when GoToAsync throws, so later taps can
            // still navigate.
            Interlocked.Exchange(ref _navigationPending, 0);
        }
    }

    private async Task HandleLogoutAsync()
    {
        _l10N ??= DiContainer?.Get<IL10NProvider>();
        // The message is null, so the alert shows only a title and two buttons; without a
        // localization provider each of those arguments is null.
        bool confirm = await DisplayAlert(_l10N?.GetStringFor("are_you_sure", "Are you sure?"), null, _l10N?.GetStringFor("logout", "Logout"), _l10N?.GetStringFor("cancel", "Cancel"));
        if (!confirm)
        {
            return;
        }

        _authorizationService ??= DiContainer?.Get<IAuthorizationService>();
        IAuthorizationService? authService = _authorizationService;
        if (authService is not null)
        {
            // Logout runs through Task.Factory.StartNew and the returned task is discarded, so
            // this method returns without waiting for logout to finish.
            _ = Task.Factory.StartNew(authService.Logout);
        }
    }
}
