/*
 * Builds the bottom tab bar, the More menu and the tab editing lists from the current user's
 * permissions, the debug setting and script-based visibility of custom objects. The chosen tab
 * order is stored as JSON in the tab bar settings, and the build, edit and prune paths all read
 * and rewrite that string. Visible custom objects are worked out in a background task and cached
 * in a field that the menu builders read. Events from the injected controllers, the sync service
 * and the connection checker trigger rebuilds, which wait while custom object metadata sync runs.
 * Results reach the UI only through this class's events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker.Event;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Translations.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation.EventsArgs;
using Zenralix.Interfaces.Components.UserProfiles.Models.Beans;
using Zenralix.Interfaces.Presenters.TabBar;
using Zenralix.Interfaces.Presenters.TabBar.Beans;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Presenters.TabBar.Standard;

public class TabBarPresenter : ITabBarPresenter
{
    /// <summary>
    /// Number of tab slots filled before the mandatory More tab is appended; the last of these
    /// slots is always kept for the Notifications tab.
    /// </summary>
    private const int MaxTabBarDynamicItemsCount = 4;
    private const string KeyScheduler = "scheduler";
    private const string KeyTx = "tx";
    /// <summary>
    /// Placeholder id for items not bound to a custom object, for placeholder sync results, and for
    /// a missing major model.
    /// </summary>
    private const int FakeId = -1;

    /// <summary>
    /// Static, so builds of the visible custom object list are serialised across every instance,
    /// not just within one.
    /// </summary>
    private static readonly object Locker = new();
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<TabBarPresenter>();
    private readonly ICustomObjectController _customObjectController;
    private readonly ICustomViewController _customViewController;
    private readonly ICustomInstanceNotificationController _notificationController;
    private readonly ICustomPermissionController _customPermissionController;
    private readonly ICustomTranslationController _translationController;
    private readonly IUserProfileController _userProfileController;
    private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
    private readonly ITabBarSettings _tabBarSettings;
    private readonly ISyncCoSettings _syncCoSettings;
    private readonly ISettings _generalSettings;
    private readonly IConnectionCheckingSettings _connectionCheckingSettings;
    private readonly IInternetConnectionChecker _internetConnectionChecker;
    private readonly IL10NProvider _l10NProvider;
    private readonly IServerSyncOperation _serverSyncOperation;
    private readonly IRemoteSettingsController _remoteSettingsController;
    /// <summary>
    /// Scheduler, Info, Setting, TxManager in that order; MissingDefaultTabBarItems relies on
    /// Scheduler being at index 0.
    /// </summary>
    private IList<TabBarSectionItem> _defaultTabBarItems;
    /// <summary>
    /// Cache read by the menu builders. It is replaced as a whole by the background build and
    /// emptied on any login state change.
    /// </summary>
    private IList<CustomObject> _visibleCustomObjects;
    /// <summary>
    /// Set between the sync service's start and stop events; while true, rebuilds are deferred and
    /// the last sync text reads "Synchronizing".
    /// </summary>
    private bool _isCoMetaDataInSync;
    /// <summary>
    /// Set only while ConstructVisibleCustomObjectsSync holds the lock, so a new background build
    /// can skip work that is already running.
    /// </summary>
    private bool _isConstructVisibleCustomObjects;
    /// <summary>
    /// Records that a rebuild was requested during a sync, so OnStopSynchronisationEvent can run it
    /// once the sync finishes.
    /// </summary>
    private bool _needRebuildVisibleCo;
    /// <summary>
    /// Last connection status accepted by OnChangeRemoteHostStatus;
    /// ConstructConnectionTabBarSection uses it to pick the connection label.
    /// </summary>
    private NetworkConnectionStatuses _lastRemoteHostStatus;

    public TabBarPresenter(ICustomObjectController customObjectController,
        IL10NProvider l10NProvider,
        ICustomViewController customViewController,
        ICustomPermissionController customPermissionController,
        ICustomTranslationController customTranslationController,
        IJsEnvironmentBuilder jsEnvironmentBuilder,
        IUserProfileController userProfileController,
        ICustomInstanceNotificationController notificationController,
        ISettings settings,
        ITabBarSettings tabBarSettings,
        ISyncCoSettings syncCoSettings,
        IConnectionCheckingSettings connectionCheckingSettings,
        ICustomObjectSynchronisationServiceExtended coSyncService,
        IInternetConnectionChecker internetConnectionChecker,
        IServerSyncOperation serverSyncOperation,
        IRemoteSettingsController remoteSettingsController)
    {
        // Each subscription below routes a status change into a rebuild or a plain source refresh;
        // only OK statuses act.
        _customObjectController = customObjectController;
        _customObjectController.ResourceAccessStatusChangeEvent +=
            OnCustomObjectsAccessStatusChangeEvent;

        // Must be assigned before ConstructDefaultTabBarItems runs at the end of the constructor,
        // because every item heading is localised through it.
        _l10NProvider = l10NProvider;

        _notificationController = notificationController;
        _notificationController.ResourceAccessStatusChangeEvent +=
            OnNotificationsAccessStatusChangeEvent;
        _notificationController.ResourceItemAccessStatusChangeEvent +=
            OnNotificationsItemAccessStatusChangeEvent;

        _customViewController = customViewController;

        _customPermissionController = customPermissionController;
        _customPermissionController.ResourceAccessStatusChangeEvent +=
            OnPermissionsAccessStatusChangeEvent;

        _translationController = customTranslationController;
        _translationController.ResourceItemAccessStatusChangeEvent +=
            OnTranslationsResourceItemAccessStatusChangeEvent;

        _jsEnvironmentBuilder = jsEnvironmentBuilder;
        _userProfileController = userProfileController;
        _generalSettings = settings;
        _tabBarSettings = tabBarSettings;
        _userProfileController.LoginStateChangeEvent += OnLoginStateChangeEvent;
        _syncCoSettings = syncCoSettings;
        _connectionCheckingSettings = connectionCheckingSettings;

        coSyncService.StartSynchronisationEvent += OnStartSynchronisationEvent;
        coSyncService.StopSynchronisationEvent += OnStopSynchronisationEvent;
        _internetConnectionChecker = internetConnectionChecker;

        _serverSyncOperation = serverSyncOperation;
        _serverSyncOperation.StatesChangedEvent += OnStatesChangedEvent;
        _remoteSettingsController = remoteSettingsController;

        _internetConnectionChecker.ChangeRemoteHostStatus += OnChangeRemoteHostStatus;
        // Seeded from the current status, so the connection section is right before any change
        // event arrives.
        _lastRemoteHostStatus = _internetConnectionChecker.RemoteHostStatus();

        _defaultTabBarItems = ConstructDefaultTabBarItems();
        _visibleCustomObjects = new List<CustomObject>();
    }

    public event EventHandler NeedUpdateTabBarsEvent;
    public event EventHandler SourceUpdatedEvent;
    public event EventHandler<IntEventArgs> NeedRemoveTabEvent;
    public event EventHandler<StringListEventArgs> NeedUpdateTabsNamesEvent;
    public event EventHandler<IntEventArgs> ChangeNotificationsTabBadgeEvent;

    /// <summary>
    /// Queried live on each read, so callers that read it twice can see two different counts.
    /// </summary>
    public int UnreadNotificationsCount => _notificationController.GetModel().GetUnreadNotificationsCount();

    /// <summary>
    /// On first run there is no saved JSON, so defaults are built. Example with scheduler allowed:
    /// 1 item, then up to 4-1-1=2 custom objects; with 2 found the count is 3, so 4-3-1=0 defaults
    /// fit; then Notifications and More give 5 tabs. Without scheduler and with only 1 visible
    /// custom object, 4-1-1=2 defaults (Info, Setting) follow.
    /// </summary>
    public async Task<IList<TabBarSectionItem>> BuildInitialTabBars()
    {
        var tabBarItems = new List<TabBarSectionItem>();

        if (string.IsNullOrEmpty(_tabBarSettings.TabBarJson))
        {
            if (IsAllowed(KeyScheduler))
            {
                tabBarItems.Add(GetTabBarSectionItemBy(TabBarSectionItemType.Scheduler));
            }

            tabBarItems.AddRange(GetCoTabBarItems(MaxTabBarDynamicItemsCount - tabBarItems.Count - 1));
            tabBarItems.AddRange(MissingDefaultTabBarItems(MaxTabBarDynamicItemsCount - tabBarItems.Count - 1));
            tabBarItems.AddRange(ReservedTabBarItems(1));
            tabBarItems.Add(GetTabBarSectionItemBy(TabBarSectionItemType.More));
        }
        else
        {
            // Saved tabs are re-filtered each time, because permissions, debug mode or custom
            // object visibility may have changed since they were stored.
            var items = JsonConvert
                .DeserializeObject<IList<TabBarSectionItem>>(_tabBarSettings.TabBarJson)?.ToList();

            tabBarItems = FilterTabs(items);

            // If filtering dropped every saved tab, the JSON is cleared and the method calls
            // itself, which then takes the default branch above; the recursion ends there because
            // that branch never checks for emptiness.
            if (tabBarItems.Count == 0)
            {
                Logger.Error($"Can't parse: {_tabBarSettings.TabBarJson}");
                _tabBarSettings.TabBarJson = string.Empty;
                tabBarItems.AddRange(await BuildInitialTabBars());
            }
        }

        // The result is persisted so the edit, prune and rename paths read the same list the UI
        // was given.
        _tabBarSettings.TabBarJson = JsonConvert.SerializeObject(tabBarItems, Formatting.None);
        return tabBarItems;
    }

    public IList<TabBarSection> ConstructMoreMenu()
    {
        var moreMenu = new List<TabBarSection>();

        if (_connectionCheckingSettings.ConnectionChecking)
        {
            moreMenu.Add(ConstructConnectionTabBarSection());
        }

        // An empty cache shows an empty custom object section and starts a background build;
        // SourceUpdatedEvent then tells the UI to ask for the menu again.
        if (_visibleCustomObjects.Count > 0)
        {
            var customObjectsSection = GetEmptySectionForCustomObjects();
            // Iterates a copy, so the background task assigning a new list does not affect this
            // loop.
            var sortedVisibleCo = _visibleCustomObjects.ToList();
            foreach (var co in sortedVisibleCo)
            {
                customObjectsSection.Items.Add(GetTabBarSectionItemBy(TabBarSectionItemType.CustomObject, co));
            }

            moreMenu.Add(customObjectsSection);
        }
        else
        {
            moreMenu.Add(GetEmptySectionForCustomObjects());
            ConstructVisibleCustomObjectsAsync();
        }

        var utilitiesSection =
            new TabBarSection(_l10NProvider.GetStringFor("utilities", "Utilities"))
            {
                Items = new List<TabBarSectionItem>()
            };

        if (IsAllowed(KeyScheduler))
        {
            utilitiesSection.Items.Add(GetTabBarSectionItemBy(TabBarSectionItemType.Scheduler));
        }

        utilitiesSection.Items.Add(GetTabBarSectionItemBy(TabBarSectionItemType.Info));

        if (_generalSettings.DebugMode)
        {
            utilitiesSection.Items.Add(GetTabBarSectionItemBy(TabBarSectionItemType.DebugMode));
        }

        utilitiesSection.Items.Add(GetTabBarSectionItemBy(TabBarSectionItemType.Setting));
        utilitiesSection.Items.Add(GetTabBarSectionItemBy(TabBarSectionItemType.Notifications));
        utilitiesSection.Items.Add(GetTabBarSectionItemBy(TabBarSectionItemType.EditTabBar));

        if (IsAllowed(KeyTx))
        {
            utilitiesSection.Items.Add(GetTabBarSectionItemBy(TabBarSectionItemType.TxManager));
        }

        utilitiesSection.Items.Add(GetTabBarSectionItemBy(TabBarSectionItemType.ServerSync));
        utilitiesSection.Items.Add(GetTabBarSectionItemBy(TabBarSectionItemType.Logout));
        moreMenu.Add(utilitiesSection);

        return moreMenu;
    }

    /// <summary>
    /// Returns two sections: the saved active tabs without More, and every allowed item not already
    /// active for the user to add. UpdateTabBars puts More back.
    /// </summary>
    public IList<TabBarSection> ConstructEditTabBarSource()
    {
        var editTabBarMenu = new List<TabBarSection>();
        editTabBarMenu.Add(new TabBarSection(_l10NProvider.GetStringFor("active_items", "Active items"))
            { Items = JsonConvert.DeserializeObject<IList<TabBarSectionItem>>(_tabBarSettings.TabBarJson)?.ToList() });

        // More is removed because UpdateTabBars appends it again when the edited list is saved.
        editTabBarMenu.FirstOrDefault()?.Items?.Remove(
            editTabBarMenu.FirstOrDefault()?.Items?.FirstOrDefault(x => Equals(x.ItemType, TabBarSectionItemType.More)));

        var otherSection =
            new TabBarSection(_l10NProvider.GetStringFor("other", "Other"))
            {
                Items = new List<TabBarSectionItem>()
            };

        foreach (var obj in _visibleCustomObjects)
        {
            // Custom objects are matched by CoId; other active items carry FakeId, so they never
            // match a real object id.
            if (editTabBarMenu.FirstOrDefault()?.Items?.FirstOrDefault(x => Equals(x.CoId, obj.Id)) == null)
            {
                otherSection.Items.Add(GetTabBarSectionItemBy(TabBarSectionItemType.CustomObject, obj));
            }
        }

        // The default list is rebuilt on each call instead of being reused from the constructor.
        _defaultTabBarItems = ConstructDefaultTabBarItems();
        foreach (var item in _defaultTabBarItems)
        {
            // Scheduler and TxManager are offered only when the profile allows them, matching the
            // checks in FilterTabs.
            if ((Equals(item.ItemType, TabBarSectionItemType.Scheduler) && !IsAllowed(KeyScheduler)) ||
                (Equals(item.ItemType, TabBarSectionItemType.TxManager) && !IsAllowed(KeyTx)))
            {
                continue;
            }

            // The comparison with false means nothing is added when the active section has no
            // items list at all, because the null result is not equal to false.
            if (editTabBarMenu.FirstOrDefault()?.Items?
                    .Any(x =>
                        Equals(x.ItemType, item.ItemType)) == false)
            {
                otherSection.Items.Add(item);
            }
        }

        // Notifications is offered back only if the user removed it from the active tabs.
        foreach (var item in ReservedTabBarItems(1))
        {
            if (editTabBarMenu.FirstOrDefault()?.Items?
                    .Any(x =>
                        Equals(x.ItemType, item.ItemType)) == false)
            {
                otherSection.Items.Add(item);
            }
        }

        if (_generalSettings.DebugMode)
        {
            if (editTabBarMenu.FirstOrDefault()?.Items?.Any(x => Equals(x.ItemType, TabBarSectionItemType.DebugMode)) ==
                false)
            {
                otherSection.Items.Add(GetTabBarSectionItemBy(TabBarSectionItemType.DebugMode));
            }
        }

        editTabBarMenu.Add(otherSection);
        return editTabBarMenu;
    }

    /// <summary>
    /// Expects the list without More, as produced by ConstructEditTabBarSource; the caller's list
    /// is changed in place by the append.
    /// </summary>
    public void UpdateTabBars(IList<TabBarSectionItem> items)
    {
        items.Add(GetTabBarSectionItemBy(TabBarSectionItemType.More)); //mandatory item
        _tabBarSettings.TabBarJson = JsonConvert.SerializeObject(items, Formatting.None);
        RaiseNeedUpdateTabBarsEvent();
    }

    private IList<TabBarSectionItem> ConstructDefaultTabBarItems()
    {
        return new List<TabBarSectionItem>
        {
            GetTabBarSectionItemBy(TabBarSectionItemType.Scheduler),
            GetTabBarSectionItemBy(TabBarSectionItemType.Info),
            GetTabBarSectionItemBy(TabBarSectionItemType.Setting),
            GetTabBarSectionItemBy(TabBarSectionItemType.TxManager)
        };
    }

    private TabBarSection ConstructConnectionTabBarSection()
    {
        var connectionSection = new TabBarSection(_l10NProvider.GetStringFor("connection", "Connection"))
        {
            Items = new List<TabBarSectionItem>()
        };

#pragma warning disable IDE0010
        // Both the full and the host-only variants of a status share one label; every other
        // status, including any added later, shows as offline. All three use the Online item type
        // and a heading color per status.
        switch (_lastRemoteHostStatus)
        {
            case NetworkConnectionStatuses.Online:
            case NetworkConnectionStatuses.OnlineOnlyHostAlive:
                connectionSection.Items.Add(new TabBarSectionItem(_l10NProvider.GetStringFor("online_caps", "ONLINE"),
                    TabBarSectionItemType.Online, string.Empty, false, FakeId,
                    headingColor: "#00B22D"));
                break;

            case NetworkConnectionStatuses.BadInternet:
            case NetworkConnectionStatuses.BadInternetOnlyHostAlive:
                connectionSection.Items.Add(new TabBarSectionItem(
                    _l10NProvider.GetStringFor("bad_internet_caps", "BAD INTERNET"), TabBarSectionItemType.Online,
                    string.Empty, false, FakeId, headingColor: "#FF8000"));
                break;

            default:
                connectionSection.Items.Add(new TabBarSectionItem(_l10NProvider.GetStringFor("offline_caps", "OFFLINE"),
                    TabBarSectionItemType.Online, string.Empty, false, FakeId,
                    headingColor: "#FF0000"));
                break;
        }
#pragma warning restore IDE0010
        return connectionSection;
    }

    /// <summary>
    /// Returns false when there is no profile, no function list or no entry with that name; only
    /// the first matching entry counts.
    /// </summary>
    private bool IsAllowed(string key)
    {
        var permission = _userProfileController.UserProfile?.AllowedFunctions?
            .FirstOrDefault(x => Equals(x.Name, key));

        return permission != null && permission.IsAllow;
    }

    /// <summary>
    /// Walks custom objects in sort order and stops once maxCount visible ones are found; each
    /// passes the full visibility check, so slow scripts scale with the number checked.
    /// </summary>
    private IList<TabBarSectionItem> GetCoTabBarItems(int maxCount)
    {
        var items = new List<TabBarSectionItem>();

        var sortedVisibleCo = GetSortedCustomObjects();
        foreach (var co in sortedVisibleCo)
        {
            // Passes the id, so the overload fetches the object again from the controller before
            // checking it.
            if (VisibleAndHasPermission(co.Id))
            {
                items.Add(GetTabBarSectionItemBy(TabBarSectionItemType.CustomObject, co));
                if (items.Count == maxCount)
                {
                    return items;
                }
            }
        }

        return items;
    }

    /// <summary>
    /// Checks run in order and stop at the first failure: null or system object, visibility script,
    /// access script, access permission rule, then at least one list, custom page or HTML view
    /// whose condition and visibility scripts are both true. A missing visibility or access script
    /// counts as true. Each exit disposes the script environment first.
    /// </summary>
    private bool VisibleAndHasPermission(CustomObject co)
    {
        if (co == null || co.System)
        {
            return false;
        }

        // The environment is scoped to this object's id, so the scripts evaluate against that
        // object.
        var js = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder
            .GetEmptyConfiguration()
            .SetCustomObjectId(co.Id));

        if (!js.CalculateFunction(co.JsVisibilityRule ?? "true"))
        {
            js.Dispose();
            return false;
        }

        if (!js.CalculateFunction(co.AccessScript ?? "true"))
        {
            js.Dispose();
            return false;
        }

        if (!HasPermissionForAccess(co.Id, js))
        {
            js.Dispose();
            return false;
        }

        foreach (var view in GetViews(co.Id))
        {
            if (js.CalculateFunction(view.ConditionScript) && js.CalculateFunction(view.ScriptVisibilityRule))
            {
                js.Dispose();
                return true;
            }
        }

        js.Dispose();
        return false;
    }

    private bool VisibleAndHasPermission(int coId)
    {
        return VisibleAndHasPermission(_customObjectController.GetCustomObjectBy(coId));
    }

    private bool HasPermissionForAccess(int coId, IJsEnvironment js)
    {
        var permission = GetPermissionsBy(coId).FirstOrDefault(x =>
            x.Action == PermissionNames.access.GetDescription());

        // An object with no access permission entry is allowed; otherwise that entry's rule script
        // decides.
        return permission == null || js.CalculateFunction(permission.Rule);
    }

    private IList<CustomPermission> GetPermissionsBy(int coId)
    {
        // Cached entries are used when present; an empty cache triggers a blocking sync for that
        // object and a second read. An object that truly has no permissions therefore syncs on
        // every call.
        var entries = _customPermissionController.GetEntriesBy(coId);
        if (entries.Count > 0)
        {
            return entries;
        }

        _customPermissionController.SyncForCoBySync(coId);
        return _customPermissionController.GetEntriesBy(coId);
    }

    /// <summary>
    /// Keeps saved order but drops scheduler and TX manager without permission, debug mode when it
    /// is off, and custom objects that are gone or hidden; other types are rebuilt as they are.
    /// </summary>
    private List<TabBarSectionItem> FilterTabs(IList<TabBarSectionItem> savedTabBarItems)
    {
        var tabBarItems = new List<TabBarSectionItem>();

        foreach (var item in savedTabBarItems)
        {
            switch (item.ItemType)
            {
                case TabBarSectionItemType.Scheduler:
                    if (IsAllowed(KeyScheduler))
                    {
                        tabBarItems.Add(GetTabBarSectionItemBy(TabBarSectionItemType.Scheduler));
                    }

                    break;
                case TabBarSectionItemType.TxManager:
                    if (IsAllowed(KeyTx))
                    {
                        tabBarItems.Add(GetTabBarSectionItemBy(TabBarSectionItemType.TxManager));
                    }

                    break;
                case TabBarSectionItemType.DebugMode:
                    if (_generalSettings.DebugMode)
                    {
                        tabBarItems.Add(GetTabBarSectionItemBy(TabBarSectionItemType.DebugMode));
                    }

                    break;
                case TabBarSectionItemType.CustomObject:
                    Logger.Trace($"Check VisibleAndHasPermission for  co '{item.Heading}' (id = {item.CoId})");
                    // Visibility is checked by id, and the object is then fetched again so the
                    // rebuilt item gets the current heading and badge.
                    if (VisibleAndHasPermission(item.CoId))
                    {
                        var co = _customObjectController.GetCustomObjectBy(item.CoId);
                        if (co != null)
                        {
                            tabBarItems.Add(
                                GetTabBarSectionItemBy(TabBarSectionItemType.CustomObject, co));
                        }
                    }
                    else
                    {
                        Logger.Trace($"Not visible co '{item.Heading}' (id = {item.CoId})");
                    }

                    break;
                default:
                    // Other types are rebuilt from their type alone, so saved headings and badges
                    // are replaced with fresh localised values.
                    tabBarItems.Add(GetTabBarSectionItemBy(item.ItemType, null));
                    break;
            }
        }

        return tabBarItems;
    }

    /// <summary>
    /// CustomObject with a null co, Online and any other type without a case here fall through to
    /// the ArgumentOutOfRangeException at the end.
    /// </summary>
    private TabBarSectionItem GetTabBarSectionItemBy(TabBarSectionItemType itemType, CustomObject? co = null)
    {
        string lastSyncTime;
        bool isMetadataSyncStatus;

        switch (itemType)
        {
            case TabBarSectionItemType.CustomObject:
                if (co != null)
                {
                    // Heading is localised per object id, falling back to Plural, then Singular,
                    // then Name. The "New" badge appears only when the remote engine value is
                    // below 2 and the object has instance notifications.
                    return new TabBarSectionItem(_l10NProvider.GetStringFor(co.Id, "object.plural",
                            co.Plural ?? co.Singular ?? co.Name), TabBarSectionItemType.CustomObject, string.Empty, false,
                        co.Id, GetCoEngine() < 2f &&
                               _notificationController.GetInstanceNotificationsCountBy(co.Id) > 0
                            ? "New"
                            : null);
                }

                break;
            case TabBarSectionItemType.Setting:
                return new TabBarSectionItem(_l10NProvider.GetStringFor("settings", "Settings"),
                    TabBarSectionItemType.Setting);

            case TabBarSectionItemType.EditTabBar:
                return new TabBarSectionItem(_l10NProvider.GetStringFor("edit_tab_bar", "Edit Tab Bar"),
                    TabBarSectionItemType.EditTabBar);

            case TabBarSectionItemType.TxManager:
                return new TabBarSectionItem(_l10NProvider.GetStringFor("tx_manager", "TX Manager"),
                    TabBarSectionItemType.TxManager);

            case TabBarSectionItemType.Logout:
                return new TabBarSectionItem(_l10NProvider.GetStringFor("logout", "Logout"),
                    TabBarSectionItemType.Logout);

            case TabBarSectionItemType.Scheduler:
                return new TabBarSectionItem(_l10NProvider.GetStringFor("scheduler", "Scheduler"),
                    TabBarSectionItemType.Scheduler);

            case TabBarSectionItemType.More:
                return new TabBarSectionItem(_l10NProvider.GetStringFor("more", "More"), TabBarSectionItemType.More);

            case TabBarSectionItemType.ServerSync:
                // When the state is Success the subtitle is the last sync time, otherwise the
                // operation's message; the state description goes into the last argument.
                isMetadataSyncStatus = _serverSyncOperation.GetStateValue() == ServiceStateValue.Success;
                return new TabBarSectionItem(_l10NProvider.GetStringFor("server_sync", "Server sync"),
                    TabBarSectionItemType.ServerSync,
                    isMetadataSyncStatus ? _serverSyncOperation.GetLastSyncTime() : _serverSyncOperation.GetMessage(),
                    false, FakeId, null, string.Empty, _serverSyncOperation.GetStateValue().GetDescription());

            case TabBarSectionItemType.MetadataSync:
                lastSyncTime = ConstructLastSyncTime();
                Logger.Trace($"Recalculate last sync time: {lastSyncTime}");
                return new TabBarSectionItem(_l10NProvider.GetStringFor("last_sync", "Last sync"),
                    TabBarSectionItemType.MetadataSync, lastSyncTime, _isCoMetaDataInSync);

            case TabBarSectionItemType.Info:
                return new TabBarSectionItem(_l10NProvider.GetStringFor("info", "Info"),
                    TabBarSectionItemType.Info);

            case TabBarSectionItemType.Notifications:
                return new TabBarSectionItem(
                    _l10NProvider.GetStringFor("notifications", "Notifications"),
                    TabBarSectionItemType.Notifications, string.Empty, false, FakeId,
                    UnreadNotificationsCount > 0
                        ? $"{UnreadNotificationsCount}"
                        : null);

            case TabBarSectionItemType.DebugMode:
                return new TabBarSectionItem(
                    _l10NProvider.GetStringFor("debug_mode", "Debug Mode"),
                    TabBarSectionItemType.DebugMode);
        }

        throw new ArgumentOutOfRangeException(nameof(itemType), itemType, null);
    }

    private TabBarSection GetEmptySectionForCustomObjects()
    {
        return new TabBarSection(_l10NProvider.GetStringFor("custom_objects", "Custom objects"))
        {
            Items = new List<TabBarSectionItem>()
        };
    }
    /// <summary>
    /// Fire-and-forget. If a build is already running this iteration is dropped, not queued.
    /// Otherwise the cache is replaced and SourceUpdatedEvent is raised from inside the task.
    /// </summary>
    private void ConstructVisibleCustomObjectsAsync()
    {
        Task.Factory.StartNew(() =>
        {
            if (_isConstructVisibleCustomObjects)
            {
                Logger.Trace("Ignore ConstructVisibleCustomObjectsAsync iteration");
            }
            else
            {
                _visibleCustomObjects = ConstructVisibleCustomObjectsSync();
                RaiseSourceUpdatedEvent();
            }
        });
    }

    /// <summary>
    /// Holds the static lock for the whole build, which may include blocking syncs and script
    /// evaluation for every custom object.
    /// </summary>
    private IList<CustomObject> ConstructVisibleCustomObjectsSync()
    {
        lock (Locker)
        {
            _isConstructVisibleCustomObjects = true;
            try
            {
                var visibleCustomObjects = GetSortedCustomObjects()
                    .Where(VisibleAndHasPermission)
                    .ToList();

                return visibleCustomObjects.ToList();
            }
            finally
            {
                // Cleared in finally, so an exception during the build still lets later builds
                // run.
                _isConstructVisibleCustomObjects = false;
            }
        }
    }

    private IOrderedEnumerable<CustomObject> GetSortedCustomObjects()
    {
        // Same lazy sync pattern as GetViews: the cache is used when it has objects, otherwise a
        // realtime sync fills it.
        var customObjects = _customObjectController.GetCustomObjects();
        // Placeholder result for the no-sync path; its Ok status keeps the error below from being
        // logged when the cache was already filled.
        var syncResult = new ResourceOperationResult(FakeId, Statuses.ResourceAccess.Ok);
        if (customObjects.Count == 0)
        {
            syncResult = _customObjectController.SyncCustomObjectsSync(ResourcePriority.Realtime);
            customObjects = _customObjectController.GetCustomObjects();
        }

        // The translation controller's major model is refreshed on each call, using the object
        // named "major_model" or FakeId when there is none.
        var majorModelId = _customObjectController.GetCustomObjectBy("major_model")?.Id ?? FakeId;
        _translationController.SetMajorModel(majorModelId);

        if (!syncResult.Status.IsOk())
        {
            Logger.Error($"Error during sync CO for tab bar menu: {syncResult.ErrorMessage}");
        }

        // The engine value decides the order direction: at 2 or above the highest Order comes
        // first, below 2 the lowest Order does.
        return GetCoEngine() >= 2f
            ? customObjects.OrderByDescending(o => o.Order)
            : customObjects.OrderBy(o => o.Order);
    }

    private float GetCoEngine()
    {
        try
        {
            return _remoteSettingsController.GetRemoteSettings().CoEngine;
        }
        catch (Exception)
        {
            // Any failure reading remote settings gives 1.0, which selects the below-2 behaviour
            // for sorting and badges.
            return 1.0f;
        }
    }

    private IEnumerable<CustomView> GetViews(int coId)
    {
        var customViews = _customViewController.GetEntriesBy(coId);
        var syncResult = new ResourceOperationResult(FakeId, Statuses.ResourceAccess.Ok);
        if (customViews.Count == 0)
        {
            syncResult = _customViewController.SyncForCoBySync(coId);
            customViews = _customViewController.GetEntriesBy(coId);
        }

        if (!syncResult.Status.IsOk())
        {
            Logger.Error($"Error during sync views for coId = {coId}: {syncResult.ErrorMessage}");
        }

        // Only these three view types count toward making an object visible in the tab bar.
        return customViews.Where(v =>
            (v.ViewType == CustomViewType.customPageView) ||
            (v.ViewType == CustomViewType.list) ||
            (v.ViewType == CustomViewType.HTMLView));
    }

    private IList<TabBarSectionItem> MissingDefaultTabBarItems(int maxCount)
    {
        var items = new List<TabBarSectionItem>();

        // Starts at index 1 to skip Scheduler, which BuildInitialTabBars adds itself. With
        // maxCount 2 and TX allowed the result is Info, Setting; TxManager is added only when a
        // third slot remains.
        for (var i = 1; items.Count < maxCount && i < _defaultTabBarItems.Count; i++)
        {
            if (Equals(_defaultTabBarItems[i].ItemType, TabBarSectionItemType.TxManager) && !IsAllowed(KeyTx))
            {
                continue;
            }

            items.Add(_defaultTabBarItems[i]);
        }

        return items;
    }

    /// <summary>
    /// Only Notifications is reserved; Take caps the list, so a count above 1 still yields one
    /// item.
    /// </summary>
    private IEnumerable<TabBarSectionItem> ReservedTabBarItems(int reservedPlaces)
    {
        var reservedItems = new List<TabBarSectionItem>
        {
            GetTabBarSectionItemBy(TabBarSectionItemType.Notifications)
        };

        return reservedItems.Take(reservedPlaces);
    }

    private bool IsOffline()
    {
        // Only a full Offline status counts; bad internet or host-only states are treated as
        // connected.
        return _internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.Offline;
    }

    /// <summary>
    /// Shows "Synchronizing" only while a sync runs and the host is not fully offline; an offline
    /// device shows the stored time instead.
    /// </summary>
    private string ConstructLastSyncTime()
    {
        if (_isCoMetaDataInSync && !IsOffline())
        {
            return _l10NProvider.GetStringFor("synchronizing", "Synchronizing");
        }

        // Zero is the stored value for a sync that has never happened.
        if (_syncCoSettings.TimeOfLastSync == 0L)
        {
            return _l10NProvider.GetStringFor("not_synchronized", "Not synchronized");
        }

        // The stored value is read as whole seconds from DateTime's tick origin and turned into
        // ticks, so it is not Unix time.
        var dateTime = new DateTime(_syncCoSettings.TimeOfLastSync * TimeSpan.TicksPerSecond);
        var nowDateTime = DateTime.Now;
        var diff = nowDateTime.Subtract(dateTime);

        if (dateTime.Year == nowDateTime.Year && dateTime.Month == nowDateTime.Month && dateTime.Day == nowDateTime.Day)
        {
            return _l10NProvider.GetStringFor("today", "Today") + $",\n{dateTime:HH:mm}";
        }

        // 2880 minutes is 48 hours, so any time on an earlier calendar day up to 48 hours ago is
        // labelled "Yesterday", even two calendar days back.
        if (diff.TotalMinutes < 2880d)
        {
            return _l10NProvider.GetStringFor("yesterday", "Yesterday") + $",\n{dateTime:HH:mm}";
        }

        return $"{dateTime:d MMM HH:mm}";
    }

    /// <summary>
    /// Re-filters the saved tabs, persists the result, then reports each dropped tab by index. The
    /// index counts only tabs kept so far, so it is each tab's position after the earlier removals.
    /// Example: saved [A,B,C] with B dropped raises 1; with A and B dropped it raises 0 twice, so
    /// receivers must remove in order.
    /// </summary>
    private void CheckAndRaiseRemoveTabIfNeed()
    {
        if (string.IsNullOrEmpty(_tabBarSettings.TabBarJson))
        {
            return;
        }

        var savedTabBarItems = JsonConvert
            .DeserializeObject<IList<TabBarSectionItem>>(_tabBarSettings.TabBarJson)?.ToList() ?? new List<TabBarSectionItem>();
        var needTabBarItems = FilterTabs(savedTabBarItems);

        // Saved even when nothing was dropped, so rebuilt headings are stored either way.
        _tabBarSettings.TabBarJson = JsonConvert.SerializeObject(needTabBarItems, Formatting.None);

        // If no tab was dropped there is nothing to remove.
        if (savedTabBarItems.Count <= needTabBarItems.Count)
        {
            return;
        }

        Logger.Trace("Tab bar items: " + _tabBarSettings.TabBarJson);

        var index = 0;
        foreach (var item in savedTabBarItems)
        {
            // Tabs match on type and custom object id; non-object tabs share FakeId, so they match
            // on type alone.
            var exist = needTabBarItems.Any(x =>
                x.ItemType == item.ItemType &&
                x.CoId == item.CoId);
            if (!exist)
            {
                RaiseNeedRemoveTabEvent(new IntEventArgs(index));
            }
            else
            {
                index++;
            }
        }
    }

    /// <summary>
    /// During a metadata sync the rebuild is only flagged; OnStopSynchronisationEvent runs it once
    /// the sync ends.
    /// </summary>
    private void QueueBuildTabsAndMenu()
    {
        if (_isCoMetaDataInSync)
        {
            _needRebuildVisibleCo = true;
        }
        else
        {
            RebuildTabsAndMenuIfNeed();
        }
    }

    private void RebuildTabsAndMenuIfNeed()
    {
        // The visible list is rebuilt in the background while pruning and renaming run at once
        // against the saved JSON; order matters, because UpdateTabBarsNames reads the JSON that
        // CheckAndRaiseRemoveTabIfNeed just rewrote.
        ConstructVisibleCustomObjectsAsync();
        CheckAndRaiseRemoveTabIfNeed();
        UpdateTabBarsNames();
    }

    private void RaiseNeedUpdateTabBarsEvent()
    {
        Logger.Trace("RaiseNeedUpdateTabBarsEvent");
        NeedUpdateTabBarsEvent?.Invoke(this, EventArgs.Empty);
    }

    private void RaiseSourceUpdatedEvent()
    {
        Logger.Trace("RaiseSourceUpdatedEvent");
        SourceUpdatedEvent?.Invoke(this, EventArgs.Empty);
    }

    private void RaiseNeedRemoveTabEvent(IntEventArgs args)
    {
        Logger.Trace($"RaiseNeedRemoveTabEvent with index = {args.Value}");
        NeedRemoveTabEvent?.Invoke(this, args);
    }

    private void UpdateTabBarsNames()
    {
        try
        {
            // Names come from the saved JSON in tab order, matching the indexes of the tabs that
            // remain after removals.
            var tabItems = JsonConvert.DeserializeObject<IList<TabBarSectionItem>>(_tabBarSettings.TabBarJson ?? string.Empty)?.ToList() ??
                           new List<TabBarSectionItem>();

            NeedUpdateTabsNamesEvent?.Invoke(this,
                new StringListEventArgs(tabItems.Select(x => x.Heading).ToList()));
        }
        catch (Exception exception)
        {
            // Errors are logged and swallowed, so a bad JSON string skips the rename without
            // breaking the rebuild.
            Logger.Error(
                $"Deserializing {_tabBarSettings?.TabBarJson} throw {exception.Message} {exception.StackTrace}",
                exception);
        }
    }

    private void OnCustomObjectsAccessStatusChangeEvent(object sender, StatusesResourceAccessEventArgs args)
    {
        Logger.Trace($"Start OnCustomObjectsAccessStatusChangeEvent");
        if (!args.Value.IsOk())
        {
            return;
        }

        Logger.Trace("OnCustomObjectsAccessStatusChangeEvent: status Ok");

        QueueBuildTabsAndMenu();
    }

    private void OnTranslationsResourceItemAccessStatusChangeEvent(object sender,
        StatusesResourceItemAccessEventArgs args)
    {
        Logger.Trace($"Start OnTranslationsResourceItemAccessStatusChangeEvent");
        if (!args.Value.Status.IsOk())
        {
            return;
        }

        Logger.Trace("OnTranslationsResourceItemAccessStatusChangeEvent: status Ok");

        QueueBuildTabsAndMenu();
    }

    private void OnNotificationsAccessStatusChangeEvent(object sender,
        StatusesResourceAccessEventArgs args)
    {
        Logger.Trace($"{nameof(OnNotificationsAccessStatusChangeEvent)} with status {args.Value.GetDescription()}");

        if (!args.Value.IsOk())
        {
            return;
        }

        // A notification change updates only the badge and the menu source; tabs are not rebuilt.
        RaiseChangeNotificationsTabBadgeEvent(UnreadNotificationsCount);
        RaiseSourceUpdatedEvent();
    }

    private void OnNotificationsItemAccessStatusChangeEvent(object sender,
        StatusesResourceItemAccessEventArgs args)
    {
        Logger.Trace(
            $"{nameof(OnNotificationsItemAccessStatusChangeEvent)} with status {args.Value.Status.GetDescription()}");

        if (!args.Value.Status.IsOk())
        {
            return;
        }

        RaiseChangeNotificationsTabBadgeEvent(UnreadNotificationsCount);
        RaiseSourceUpdatedEvent();
    }

    private void RaiseChangeNotificationsTabBadgeEvent(int count)
    {
        ChangeNotificationsTabBadgeEvent?.Invoke(this, new IntEventArgs(count));
    }

    private void OnPermissionsAccessStatusChangeEvent(object sender,
        StatusesResourceAccessEventArgs args)
    {
        Logger.Trace($"Start OnPermissionsAccessStatusChangeEvent");
        if (!args.Value.IsOk())
        {
            return;
        }

        Logger.Trace("OnPermissionsAccessStatusChangeEvent: status Ok");

        QueueBuildTabsAndMenu();
    }

    private void OnStopSynchronisationEvent(object sender,
        CustomObjectSynchronisationServiceEventArgs args)
    {
        Logger.Trace($"OnStopSynchronisationEvent");
        // Cleared before the check below, so the rebuild it may start is not deferred again.
        _isCoMetaDataInSync = false;
        if (_needRebuildVisibleCo)
        {
            _needRebuildVisibleCo = false;
            RebuildTabsAndMenuIfNeed();
        }
        else
        {
            // Even without a pending rebuild, the source is refreshed so the last sync text leaves
            // the "Synchronizing" state.
            RaiseSourceUpdatedEvent();
        }
    }

    private void OnStartSynchronisationEvent(object sender,
        CustomObjectSynchronisationServiceEventArgs args)
    {
        Logger.Trace($"OnStartSynchronisationEvent");
        _isCoMetaDataInSync = true;
    }

    private void OnChangeRemoteHostStatus(object sender, NetworkConnectionStatusesArgs args)
    {
        Logger.Debug("OnChangeInternetStatus");
        // Repeats of the same status are ignored. While logged out the change is dropped without
        // updating the stored status, so the next change is compared with the older value.
        if (_lastRemoteHostStatus == args.Value || !_userProfileController.IsUserLogged())
        {
            return;
        }

        Logger.Trace("OnChangeInternetStatus -> rebuild");
        _lastRemoteHostStatus = args.Value;

        Logger.Trace($"OnChangeRemoteHostStatus: {_lastRemoteHostStatus.GetDescription()}");
        RaiseSourceUpdatedEvent();
    }

    private void OnLoginStateChangeEvent(object sender, StatesLoginEventArgs args)
    {
        // Emptying the cache makes the next ConstructMoreMenu start a fresh background build for
        // the new user.
        _visibleCustomObjects.Clear();
    }

    private void OnStatesChangedEvent(object? sender, EventArgs args)
    {
        Logger.Trace(nameof(OnStatesChangedEvent));
        // Any server sync state change refreshes the menu source so the Server sync item shows the
        // new state and subtitle.
        RaiseSourceUpdatedEvent();
    }
}
