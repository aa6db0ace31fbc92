/*
 * Keeps a cached snapshot for a "more" menu: an ordered list of menu entries and a summary of the
 * current user with a display name, initials and an online flag. RequestLoad rebuilds the snapshot
 * on the thread pool. Events from the connection checker, the server sync operation, the login
 * controller and the custom object sync service rebuild it on the thread that raised them. Each
 * rebuild computes both parts outside the lock, swaps them together under Locker and then raises
 * SourceUpdatedEvent. Readers receive copies taken under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker.Event;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation.EventsArgs;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Components.UserProfiles.Models;
using Zenralix.Interfaces.Presenters.MoreMenu;
using Zenralix.Interfaces.Presenters.MoreMenu.Beans;
using Zenralix.Interfaces.Presenters.TabBar;

namespace Zenralix.Implementations.Presenters.MoreMenu.Standard;

public class MoreMenuPresenter : IMoreMenuPresenter
{
    private const string KeyScheduler = "scheduler";
    private const string KeyTx = "tx";

    /// <summary>
    /// The lock is static, so every instance of this presenter shares it.
    /// </summary>
    private static readonly object Locker = new();

    private readonly IL10NProvider _l10NProvider;
    private readonly IUserProfileController _userProfileController;
    private readonly IInternetConnectionChecker _internetConnectionChecker;
    private readonly ISettings _generalSettings;
    private readonly IServerSyncOperation _serverSyncOperation;

    private List<MoreMenuItemInfo> _items = [];
    /// <summary>
    /// Placeholder until the first rebuild: empty name, "?" initials, offline.
    /// </summary>
    private MoreMenuUserInfo _userInfo = new(string.Empty, "?", false);

    /// <summary>
    /// Written by the connectivity handler and read by rebuilds that may run on other threads. It
    /// starts false, so the user shows as offline until the first status event arrives.
    /// </summary>
    private volatile bool _isRemoteReachable;

    public MoreMenuPresenter(
        IL10NProvider l10NProvider,
        IUserProfileController userProfileController,
        IInternetConnectionChecker internetConnectionChecker,
        ISettings generalSettings,
        IServerSyncOperation serverSyncOperation,
        ICustomObjectSynchronisationServiceExtended coSyncService)
    {
        _l10NProvider = l10NProvider;
        _userProfileController = userProfileController;
        _internetConnectionChecker = internetConnectionChecker;
        _generalSettings = generalSettings;
        _serverSyncOperation = serverSyncOperation;

        _internetConnectionChecker.ChangeRemoteHostStatus += OnChangeRemoteHostStatus;
        _serverSyncOperation.StatesChangedEvent += OnStatesChangedEvent;
        _userProfileController.LoginStateChangeEvent += OnLoginStateChangeEvent;
        // The sync service is only subscribed to and not stored. Both its start and stop events
        // trigger a rebuild.
        coSyncService.StartSynchronisationEvent += OnStartSynchronisationEvent;
        coSyncService.StopSynchronisationEvent += OnStopSynchronisationEvent;
    }

    public event EventHandler? SourceUpdatedEvent;

    public void RequestLoad()
    {
        // The returned task is not kept, so this returns before the snapshot exists. Callers learn
        // of the result through SourceUpdatedEvent.
        Task.Factory.StartNew(RebuildSnapshot);
    }

    public IReadOnlyList<MoreMenuItemInfo> GetItems()
    {
        lock (Locker)
        {
            // Returns a copy, so callers can enumerate it while a rebuild replaces _items.
            return _items.ToList();
        }
    }

    public MoreMenuUserInfo GetUserInfo()
    {
        lock (Locker)
        {
            return new MoreMenuUserInfo(_userInfo.DisplayName, _userInfo.Initials, _userInfo.IsOnline);
        }
    }

    private void RebuildSnapshot()
    {
        // Both parts are built outside the lock, so slow profile, settings or localization calls
        // do not block readers.
        var userInfo = BuildUserInfo();
        var items = BuildUtilitiesItems();

        // Both fields are swapped under one lock, so a reader never pairs items from one rebuild
        // with user info from another.
        lock (Locker)
        {
            _items = items;
            _userInfo = userInfo;
        }

        // Raised after the lock is released, on the rebuilding thread.
        RaiseSourceUpdatedEvent();
    }

    /// <summary>
    /// The order is fixed: scheduler if allowed, info, debug mode if DebugMode is set, settings, TX
    /// manager if allowed, server sync, logout. The list therefore has between four and seven
    /// entries.
    /// </summary>
    private List<MoreMenuItemInfo> BuildUtilitiesItems()
    {
        var items = new List<MoreMenuItemInfo>();

        if (IsAllowed(KeyScheduler))
        {
            items.Add(BuildSchedulerItem());
        }

        items.Add(BuildInfoItem());

        if (_generalSettings.DebugMode)
        {
            items.Add(BuildDebugModeItem());
        }

        items.Add(BuildSettingsItem());

        if (IsAllowed(KeyTx))
        {
            items.Add(BuildTxManagerItem());
        }

        items.Add(BuildServerSyncItem());
        items.Add(BuildLogoutItem());

        return items;
    }

    private bool IsAllowed(string key)
    {
        // Matching is exact and case-sensitive. A key that is missing from the list counts as not
        // allowed, as does every key once the user has logged out and the list is gone.
        var item = _userProfileController.UserProfile?.AllowedFunctions?
            .FirstOrDefault(x => Equals(x.Name, key));

        // If the key appears more than once, only the first match decides.
        return item is not null && item.IsAllow;
    }

    private MoreMenuUserInfo BuildUserInfo()
    {
        var profile = _userProfileController.UserProfile;

        var name = profile?.UserName?.Trim() ?? string.Empty;
        var surname = profile?.Surname?.Trim() ?? string.Empty;
        var login = profile?.Login?.Trim() ?? string.Empty;

        // Blank parts are dropped. For example, name "Ann" with a blank surname gives "Ann". If
        // both are blank, the trimmed login is used, or the localized "User" when the login is
        // blank too.
        var fullName = string.Join(" ", new[] { name, surname }.Where(s => !string.IsNullOrWhiteSpace(s)));
        if (string.IsNullOrWhiteSpace(fullName))
        {
            fullName = string.IsNullOrWhiteSpace(login)
                ? _l10NProvider.GetStringFor("user", "User")
                : login;
        }

        // For example, name "ann" and surname "lee" give "AL". With both blank, login "jdoe" gives
        // "JD" and the fallback "User" gives "US".
        var initials = BuildInitials(string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(surname)
            ? fullName
            : $"{name} {surname}");

        var isOnline = _isRemoteReachable;

        return new MoreMenuUserInfo(fullName, initials, isOnline);
    }

    private static string BuildInitials(string value)
    {
        // Splits on single spaces and keeps at most two words, so "Mary Ann Smith" gives "MA". A
        // null value yields "?".
        var parts = (value ?? string.Empty)
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Take(2)
            .ToList();

        if (parts.Count == 0)
        {
            return "?";
        }

        if (parts.Count == 1)
        {
            // A one-letter word such as "x" gives "X". A longer single word gives its first two
            // letters upper-cased.
            if (parts[0].Length < 2)
            {
                return parts[0].ToUpperInvariant();
            }

            return parts[0][..2].ToUpperInvariant();
        }

        return $"{parts[0][0]}{parts[1][0]}".ToUpperInvariant();
    }

    private MoreMenuItemInfo BuildSchedulerItem()
    {
        return new MoreMenuItemInfo(
            _l10NProvider.GetStringFor(KeyScheduler, "Scheduler"),
            string.Empty,
            string.Empty,
            "calendar-days",
            "#2563EB",
            false,
            null);
    }

    private MoreMenuItemInfo BuildInfoItem()
    {
        return new MoreMenuItemInfo(
            _l10NProvider.GetStringFor("info", "Info"),
            string.Empty,
            string.Empty,
            "circle-info",
            "#0EA5E9",
            false,
            "userinfo");
    }

    private MoreMenuItemInfo BuildDebugModeItem()
    {
        return new MoreMenuItemInfo(
            _l10NProvider.GetStringFor("debug_mode", "Debug Mode"),
            string.Empty,
            string.Empty,
            "bug",
            "#B45309",
            false,
            "debugmode");
    }

    private MoreMenuItemInfo BuildSettingsItem()
    {
        return new MoreMenuItemInfo(
            _l10NProvider.GetStringFor("settings", "Settings"),
            string.Empty,
            string.Empty,
            "gear",
            "#475569",
            false,
            "settings");
    }

    private MoreMenuItemInfo BuildTxManagerItem()
    {
        return new MoreMenuItemInfo(
            _l10NProvider.GetStringFor("tx_manager", "TX Manager"),
            string.Empty,
            string.Empty,
            "right-left",
            "#0F766E",
            false,
            null);
    }

    private MoreMenuItemInfo BuildServerSyncItem()
    {
        // While a sync is in progress, the subtitle shows the last sync time and the item's
        // boolean flag is set. Otherwise it shows the operation's message.
        var isRunning = _serverSyncOperation.GetStateValue() == ServiceStateValue.Progress;
        var message = isRunning
            ? _serverSyncOperation.GetLastSyncTime()
            : _serverSyncOperation.GetMessage();

        // Removes carriage returns and turns line feeds into spaces, so the subtitle stays on one
        // line. For example, "Done\r\nOK " becomes "Done OK".
        message = (message ?? string.Empty).Replace("\r", string.Empty).Replace("\n", " ").Trim();

        return new MoreMenuItemInfo(
            _l10NProvider.GetStringFor("server_sync", "Server sync"),
            message,
            string.Empty,
            "arrows-rotate",
            "#0891B2",
            isRunning,
            "serversync");
    }

    private MoreMenuItemInfo BuildLogoutItem()
    {
        return new MoreMenuItemInfo(
            _l10NProvider.GetStringFor("logout", "Logout"),
            string.Empty,
            string.Empty,
            "right-from-bracket",
            "#DC2626",
            false,
            "logout");
    }

    private void RaiseSourceUpdatedEvent()
    {
        SourceUpdatedEvent?.Invoke(this, EventArgs.Empty);
    }

    private void OnChangeRemoteHostStatus(object? sender, NetworkConnectionStatusesArgs args)
    {
        // Any status other than Down counts as reachable. The value is stored even when no user is
        // logged in, so the next rebuild picks it up.
        _isRemoteReachable = args.Value != NetworkConnectionStatuses.Down;

        // No rebuild happens while logged out. The new status waits for the next rebuild from
        // another trigger.
        if (!_userProfileController.IsUserLogged())
        {
            return;
        }

        RebuildSnapshot();
    }

    private void OnLoginStateChangeEvent(object? sender, StatesLoginEventArgs args)
    {
        // Runs on both login and logout, so the menu and user info follow the current profile.
        RebuildSnapshot();
    }

    private void OnStartSynchronisationEvent(object? sender, CustomObjectSynchronisationServiceEventArgs args)
    {
        RebuildSnapshot();
    }

    private void OnStopSynchronisationEvent(object? sender, CustomObjectSynchronisationServiceEventArgs args)
    {
        RebuildSnapshot();
    }

    private void OnStatesChangedEvent(object? sender, EventArgs args)
    {
        // Each sync state change rebuilds the whole snapshot, not only the server sync item.
        RebuildSnapshot();
    }
}
