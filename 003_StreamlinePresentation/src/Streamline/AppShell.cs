using CommunityToolkit.Mvvm.Messaging;
using Streamline.Messages;
using Streamline.Presentation.Services;
using Streamline.Presentation.UI.Pages;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.Presenters.TabBar;
using Zenralix.Interfaces.Presenters.TabBar.Beans;

namespace Streamline;

/// <summary>
/// The app's shell once a user is logged in: the tab bar that the tab bar presenter builds from
/// the synced metadata (rebuilt when it asks for it or a ConstructTabsMessage comes) with the
/// objects tab, the routes the pages navigate to (a record's form on an OpenFormMessage, a view's map on an OpenMapViewMessage), and the
/// start page of the login.
/// </summary>
public class AppShell : Shell, IRecipient<ConstructTabsMessage>, IRecipient<OpenFormMessage>, IRecipient<OpenMapViewMessage>, IRecipient<ObjectsTabIconMessage>
{
    // The more menu's routes (MoreMenuPresenter) and the pages opened with a query.
    private const string UserInfoRoute = "userinfo";
    private const string DebugModeRoute = "debugmode";
    private const string SettingsRoute = "settings";
    private const string ServerSyncRoute = "serversync";
    private const string GridRoute = "GridViewPage";
    private const string FormRoute = "COFormPage";
    private const string ReportRoute = "CoReportPage";

    /// <summary>
    /// The objects tab's own icon, which it shows while no object's grid is open on it.
    /// </summary>
    private const string ObjectsIcon = "table-list";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<AppShell>();

    /// <summary>
    /// The page a tab of each kind shows; tabs of the other kinds (scheduler, TX manager) have no
    /// page in this app and are left out.
    /// </summary>
    private static readonly Dictionary<TabBarSectionItemType, Func<TabBarSectionItem, Page>> TabPages = [];

    private readonly ITabBarPresenter _tabBarPresenter;
    private readonly IAuthorizationService _authorizationService;
    private string _shownTabs;
    private ShellContent _objectsTab;

    static AppShell()
    {
        Routing.RegisterRoute(ServerSyncRoute, typeof(ServerSyncPage));
        TabPages[TabBarSectionItemType.ServerSync] = _ => new ServerSyncPage();
        TabPages[TabBarSectionItemType.More] = _ => new MoreMenuPage();
        Routing.RegisterRoute(UserInfoRoute, typeof(UserInfoPage));
        Routing.RegisterRoute(DebugModeRoute, typeof(DebugModePage));
        Routing.RegisterRoute(SettingsRoute, typeof(SettingsPage));
        TabPages[TabBarSectionItemType.Info] = _ => new UserInfoPage();
        TabPages[TabBarSectionItemType.Settings] = _ => new SettingsPage();
        TabPages[TabBarSectionItemType.DebugMode] = _ => new DebugModePage();
        TabPages[TabBarSectionItemType.NotificationPanel] = _ => new NotificationsPage();
        Routing.RegisterRoute(FormRoute, typeof(COFormPage));
        Routing.RegisterRoute(GridRoute, typeof(GridViewPage));
        Routing.RegisterRoute(ReportRoute, typeof(CoReportPage));
        TabPages[TabBarSectionItemType.Co] = item => new GridViewPage(item.CoId);
    }

    public AppShell()
    {
        _tabBarPresenter = MauiProgram.Container.Get<ITabBarPresenter>();
        _authorizationService = MauiProgram.Container.Get<IAuthorizationService>();
        _tabBarPresenter.NeedUpdateTabBarsEvent += OnTabsChanged;
        _tabBarPresenter.NeedRemoveTabEvent += OnTabsChanged;
        _tabBarPresenter.NeedUpdateTabsNamesEvent += OnTabsChanged;
        WeakReferenceMessenger.Default.RegisterAll(this);
        _ = BuildTabsAsync(true);
    }

    public void Receive(ConstructTabsMessage message) => _ = BuildTabsAsync(message.Value);

    /// <summary>
    /// Opens the record's form on the tab shown, over the page that asked.
    /// </summary>
    public void Receive(OpenFormMessage message)
    {
        var route = $"{FormRoute}?coId={message.CoId}&ciId={message.CiId}" + (message.ViewId is { } viewId ? $"&viewId={viewId}" : string.Empty);
        Dispatcher.Dispatch(async () =>
        {
            try
            {
                await GoToAsync(route);
            }
            catch (Exception ex)
            {
                Logger.Error($"Opening {route} failed: {ex.Message}", ex);
            }
        });
    }

    /// <summary>
    /// The map of a view over the page on show.
    /// </summary>
    public void Receive(OpenMapViewMessage message) =>
        Dispatcher.Dispatch(() => Navigation.PushAsync(new MapPage(message.CoId, message.ViewId, 0, message.MapRecord, 0)));

    /// <summary>
    /// The objects tab shows the icon of the object whose grid is open on it, or its own.
    /// </summary>
    public void Receive(ObjectsTabIconMessage message) => Dispatcher.Dispatch(() =>
    {
        if (_objectsTab != null)
            _objectsTab.Icon = FaIcon(message.Value ?? ObjectsIcon);
    });

    private static FontImageSource FaIcon(string name) => new()
    {
        Glyph = FontAwesomeService.GetIconUnicode(name) ?? string.Empty,
        FontFamily = FontAwesomeService.GetFontFamily(name),
    };

    /// <summary>
    /// A shell that has left the window (logout) no longer follows the presenter.
    /// </summary>
    protected override void OnParentSet()
    {
        base.OnParentSet();
        if (Parent != null)
            return;
        _tabBarPresenter.NeedUpdateTabBarsEvent -= OnTabsChanged;
        _tabBarPresenter.NeedRemoveTabEvent -= OnTabsChanged;
        _tabBarPresenter.NeedUpdateTabsNamesEvent -= OnTabsChanged;
        WeakReferenceMessenger.Default.UnregisterAll(this);
    }

    /// <summary>
    /// A switch to another tab sends Disappearing to the tab's root page alone; a page pushed on
    /// the tab gets it here, so that it leaves the shared presenters to the page shown, and takes
    /// them again when its tab shows it (Appearing). The root keeps the shell's own order.
    /// </summary>
    protected override void OnNavigating(ShellNavigatingEventArgs args)
    {
        base.OnNavigating(args);
        if (args.Source == ShellNavigationSource.ShellSectionChanged && !args.Cancelled && CurrentItem?.CurrentItem?.Stack.Count > 1
            && args.Target?.Location != args.Current?.Location)
            CurrentPage?.SendDisappearing();
    }

    private void OnTabsChanged(object sender, EventArgs e) => _ = BuildTabsAsync(false);

    /// <summary>
    /// The presenter builds the tabs off the main thread (it reads the metadata and may sync
    /// permissions); the shell takes them on it.
    /// </summary>
    private async Task BuildTabsAsync(bool showStartPage)
    {
        try
        {
            var items = await Task.Run(_tabBarPresenter.BuildInitialTabBars);
            var tabs = string.Join("|", items.Where(item => TabPages.ContainsKey(item.ItemType))
                .Select(item => $"{item.ItemType} {item.CoId} {item.Heading}"));
            await Dispatcher.DispatchAsync(() =>
            {
                // Unchanged tabs (each metadata sync renames them, mostly to the names they have)
                // are kept with the pages open in them.
                if (tabs == _shownTabs)
                    return;
                _shownTabs = tabs;
                var tabBar = new TabBar();
                foreach (var item in items)
                {
                    if (TabPages.TryGetValue(item.ItemType, out var create))
                        tabBar.Items.Add(new ShellContent { Title = item.Heading, ContentTemplate = new DataTemplate(() => create(item)) });
                }

                // The objects the user may see are listed on the objects tab, before "More" (which
                // the presenter puts last); their grids open on it.
                _objectsTab = new ShellContent
                {
                    Title = MauiProgram.Container.Get<IL10NProvider>().GetStringFor("objects", "Objects"),
                    Icon = FaIcon(ObjectsIcon),
                    ContentTemplate = new DataTemplate(() => new CustomObjectsListPage()),
                };
                tabBar.Items.Insert(Math.Max(0, tabBar.Items.Count - 1), _objectsTab);

                Items.Clear();
                Items.Add(tabBar);
            });
            if (showStartPage)
                await Dispatcher.DispatchAsync(ShowStartPageAsync);
        }
        catch (Exception ex)
        {
            Logger.Error($"Building the tabs failed: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// The page the login names to open first: a record's form or an object's records.
    /// </summary>
    private Task ShowStartPageAsync()
    {
        var start = _authorizationService.StartPage;
        if (start == null)
            return Task.CompletedTask;
        if (start.CiId > 0)
            return GoToAsync($"{FormRoute}?coId={start.CoId}&ciId={start.CiId}&viewId={start.ViewId}");
        return start.CoId > 0 ? GoToAsync($"{GridRoute}?coId={start.CoId}") : Task.CompletedTask;
    }
}
