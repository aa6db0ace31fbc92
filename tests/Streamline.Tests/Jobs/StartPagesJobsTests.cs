/*
 * Drives the app's pages on the device host against the stub server, mostly with the sample user
 * signed in directly instead of through the login page. xUnit builds a new instance for each test,
 * so each test gets its own AppHost. The test starts a DeviceHost over that container, taps and
 * types by visible text, and waits for text on the rendered screen. Screen text is read back
 * through Tabs, Rows and Setting. Tests that need a sync caught in progress register a Hold on the
 * server's records-update route, which blocks that request until it is released. The xUnit
 * collection keeps these tests from running at the same time as others in it, which matters
 * because DeviceServices is reached statically.
 */
using System.Text.RegularExpressions;
using Microsoft.Maui.Networking;
using Newtonsoft.Json.Linq;
using Streamline.Device;
using Streamline.StubServer;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.Components.Services.CustomRecordSynchronisation;
using Zenralix.Interfaces.Presenters.TabBar;

namespace Streamline.Tests.Jobs;

/// <summary>
/// The pages of the start as the app shows them on the device host against stubs/Server: the tabs
/// after login, the more menu and the pages it opens (user info, debug mode, settings, server
/// sync), logout, and the branches these pages decide on.
/// </summary>
[Collection(DeviceCollection.Name)]
public class StartPagesJobsTests : IDisposable
{
    /// <summary>
    /// Upper bound for every wait on screen text, sign-in or a held request; a wait that succeeds
    /// returns at once, so the bound only lengthens failing runs.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);

    /// <summary>
    /// The time a sync step shows, as the server sync page writes it.
    /// </summary>
    private static readonly Regex SyncTime = new(@"\d\d/\d\d/\d{4} \d\d:\d\d");

    /// <summary>
    /// Disposed after each test by Dispose, which tears down this test's container and stub server.
    /// </summary>
    private readonly AppHost _app = new();

    public void Dispose() => _app.Dispose();

    [Fact]
    public void AfterLoginTheTabsComeFromTheSyncedMetadata()
    {
        // Sign-in goes through AppHost rather than the login page, so the tab bar checked here
        // comes only from the metadata synced for the sample user.
        using var device = StartLoggedIn();

        // The tab bar of the sample's metadata: its two objects, the default item in the slot they
        // leave, notifications and More, with the shell's objects list before More.
        Assert.Equal(["Sites", "Work orders", "Info", "Notifications", "Objects", "More"], Tabs(device.Screen()));
        // The tab bar is also kept as JSON in the tab settings; finding a synced object's title
        // there shows the bar was stored as well as drawn.
        Assert.Contains("\"Work orders\"", _app.Get<ITabBarSettings>().TabBarJson);
    }

    [Fact]
    public void TheMoreMenuOpensItsPagesAndLogsOut()
    {
        using var device = StartLoggedIn();

        // Each item is opened, recognised by a text only its page shows, and closed with Back, so
        // the next OpenFromMore starts again from the More tab.
        OpenFromMore(device, "Info", "Dana Demo");
        device.Back();
        OpenFromMore(device, "Debug Mode", "Force sync CO records");
        device.Back();
        OpenFromMore(device, "Settings", "## USER SETTINGS");
        device.Back();
        OpenFromMore(device, "Server sync", "co records");
        device.Back();

        // Logout asks for confirmation, and the second Logout tap is the dialog's button; after it
        // the Sign in button must show and the service must report no user.
        OpenFromMore(device, "Logout", "Are you sure?");
        device.Tap("Logout");
        Assert.True(device.WaitFor("(Sign in)", Patience), device.Screen());
        Assert.False(_app.Get<IAuthorizationService>().IsUserLogged());
    }

    [Fact]
    public void SettingsShowTheirGroupsReadOnlyWhileLoggedInAndTwentyTapsOnTheTitleRevealTheHiddenItems()
    {
        using var device = StartLoggedIn();
        OpenFromMore(device, "Settings", "## ABOUT");
        Assert.All(new[] { "## NETWORK", "## USER SETTINGS", "## PHOTO COMPRESSING", "## SEARCH BEHAVIOUR", "## APPLICATION INFO" },
            group => Assert.Contains(group, device.Screen()));

        // While a user is logged in, the save-password switch refuses to change: tapping it shows
        // the warning and the switch stays on.
        device.Tap("Save password:");
        Assert.True(device.WaitFor("cannot be adjusted when the user is logged in", Patience), device.Screen());
        Assert.Contains("[on] Save password:", device.Screen());

        // The loop taps the page title nineteen times (tap runs from 1 to 19), which must not yet
        // reveal the eye button; the twentieth tap below reveals it, and tapping the eye shows the
        // hidden groups.
        for (var tap = 1; tap < 20; tap++)
            device.Tap("Settings");
        Assert.DoesNotContain("(ic_eye)", device.Screen());
        device.Tap("Settings");
        device.Tap("ic_eye");
        Assert.True(device.WaitFor("## CONNECTION CHECKING", Patience), device.Screen());
        Assert.All(new[] { "## MAP VIEW SETTINGS", "## LOGGER SETTINGS", "## SSO SETTINGS", "Debug Mode:" },
            hidden => Assert.Contains(hidden, device.Screen()));

        // The revealed items stay when the page appears again on its tab.
        device.Tap("Sites");
        device.Tap("More");
        Assert.True(device.WaitFor("## ABOUT", Patience), device.Screen());
        // WaitUntil returns false when its condition never holds in time, so asserting false
        // checks that the connection-checking group stays on screen for the whole three seconds
        // after the tab is shown again.
        Assert.False(device.WaitUntil(screen => !screen.Contains("## CONNECTION CHECKING"), TimeSpan.FromSeconds(3)), device.Screen());
    }

    [Fact]
    public void ASettingChangedBeforeLoginKeepsItsValueWhenTheAppStartsAgain()
    {
        // The first app instance is disposed at the end of this block, before RestartApp, so the
        // second start can only show a value that was stored.
        using (var device = StartApp())
        {
            device.Tap("Settings");
            Assert.True(device.WaitFor("Resolution quality level (%):", Patience), device.Screen());
            // The row is tapped to open its editor, then typed into and applied; Setting reads the
            // value back as the last line of the row's list item.
            device.Tap("Resolution quality level (%):");
            device.Type("Resolution quality level (%):", "80");
            device.Tap("Apply");
            Assert.True(device.WaitUntil(screen => Setting(screen, "Resolution quality level (%):") == "80", Patience), device.Screen());
            device.Back();
            Assert.True(device.WaitFor("(Sign in)", Patience), device.Screen());
        }

        _app.RestartApp();
        using var again = StartApp();
        again.Tap("Settings");
        Assert.True(again.WaitFor("Resolution quality level (%):", Patience), again.Screen());
        Assert.Equal("80", Setting(again.Screen(), "Resolution quality level (%):"));
    }

    [Fact]
    public void TheServerSyncPageShowsEachSyncsStateAndTime()
    {
        using var device = StartLoggedIn();
        // With custom_instances/updates held, the records sync started next stays in progress,
        // which keeps the server sync page in its busy state for the checks below.
        using var hold = HoldRecordUpdates();
        _app.Get<ICustomRecordSynchronisationService>().SyncCustomRecords();
        // Reached is set only once the server's handler has the request, so from here on the co
        // records step is known to be running.
        Assert.True(hold.Reached.Wait(Patience), "the records sync did not ask for updates");

        OpenFromMore(device, "Server sync", "co records");
        var rows = Rows(device.Screen());
        // The keys are compared as a sequence, so the page's order of sync steps is checked as
        // well as their names.
        Assert.Equal(new[] { "users", "settings", "translations", "custom objects privileges", "custom objects models",
            "co records custom sync", "co records" }, rows.Keys);
        Assert.All(rows.Where(row => row.Key != "co records"), row => Assert.Equal("waiting for sync", row.Value));
        Assert.Matches(SyncTime, rows["co records"]);
        Assert.Contains("(busy)", device.Screen());

        // Releasing lets the handler answer with an empty array; the sync then ends, its row goes
        // back to waiting for sync, and the busy marker disappears.
        hold.Release();
        Assert.True(device.WaitUntil(screen => Rows(screen).GetValueOrDefault("co records") == "waiting for sync", Patience), device.Screen());
        Assert.DoesNotContain("(busy)", device.Screen());
    }

    [Fact]
    public void DebugModeForcesAMetadataSyncOfTheChosenObject()
    {
        using var device = StartLoggedIn();
        OpenFromMore(device, "Debug Mode", "Force sync CO meta");
        // The request count is taken before the tap, so Skip examines only requests made by the
        // forced sync and not those made at login.
        var asked = _app.Server.Received.Count;

        device.Tap("Force sync CO meta");
        // The forced sync first asks which object to sync, and tapping Work orders picks it.
        Assert.True(device.WaitFor("(Work orders)", Patience), device.Screen());
        device.Tap("Work orders");
        Assert.True(device.WaitFor("Sync CO meta data ended", Patience), device.Screen());

        Assert.Contains("custom_objects/updates", _app.Server.Received.Skip(asked));
        // The shell keeps its tabs and the page open in the More tab.
        Assert.False(device.WaitUntil(screen => !screen.Contains("# Debug Mode"), TimeSpan.FromSeconds(1)), device.Screen());
    }

    [Fact]
    public void UserInfoListsTheProfileAndChecksForANewerVersion()
    {
        var releases = Path.Combine(_app.ServerData, "mobile_clients.json");
        // newer is cloned from this object before the edit, so it keeps the server's original
        // release while sameVersion gets version_code 1 and is served for the first check.
        var sameVersion = JObject.Parse(File.ReadAllText(releases));
        var newer = sameVersion.DeepClone();
        sameVersion["android"]!["version_code"] = 1;
        File.WriteAllText(releases, sameVersion.ToString());
        using var device = StartLoggedIn();

        OpenFromMore(device, "Info", "Dana Demo");
        // Rows maps each list heading to its last line, so the Login heading maps to the login
        // shown beneath it.
        var rows = Rows(device.Screen());
        Assert.Equal("demo", rows["Login"]);
        Assert.Equal("demo@example.com", rows["E-mail"]);
        Assert.Equal("Field engineer", rows["Role"]);
        Assert.Equal("North team", rows["Workgroups"]);

        device.Tap("Check for new Release");
        Assert.True(device.WaitFor("No new release version", Patience), device.Screen());
        device.Tap("OK");

        // Writing the unedited release back makes the next check find a newer version; cancelling
        // its prompt leaves a button that offers the update.
        File.WriteAllText(releases, newer.ToString());
        device.Tap("Check for new Release");
        Assert.True(device.WaitFor("Version 1.1.0 brings the new calendar. Install it now?", Patience), device.Screen());
        device.Tap("Cancel");
        Assert.True(device.WaitFor("(New Release is available. Click to update)", Patience), device.Screen());
    }

    [Fact]
    public void InfoSharesTheChosenLogFile()
    {
        using var device = StartLoggedIn();
        OpenFromMore(device, "Info", "(Share logs)");

        device.Tap("Share logs");
        Assert.True(device.WaitFor("Please choose a file to share:", Patience), device.Screen());
        // The chooser lists log files as buttons named "Log - " plus eight digits and ".log"; the
        // first one on the screen is picked, and its name is tapped and expected in the share
        // text.
        var log = Regex.Match(device.Screen(), @"\((Log - \d{8}\.log)\)").Groups[1].Value;
        device.Tap(log);

        Assert.True(device.WaitFor($"shared: Share logs: {log}", Patience), device.Screen());
        // Exactly one share request must reach the device's share service, and the file it names
        // must exist on disk.
        Assert.True(File.Exists(DeviceServices.Share.Requests.Single().File));
    }

    [Fact]
    public void OfflineTheLastUserLogsInAgainFromTheLoginPage()
    {
        using var device = StartLoggedIn();
        // Logging out through the service leaves the login page offering to continue as the last
        // user, shown with name and role.
        _app.Get<IAuthorizationService>().Logout();
        Assert.True(device.WaitFor("(Continue as Dana Demo (Field engineer))", Patience), device.Screen());

        // With network access set to none, continuing must sign in from stored data; the count
        // taken next lets the check below confirm that no users/login request followed.
        DeviceServices.Connectivity.Set(NetworkAccess.None);
        var asked = _app.Server.Received.Count;
        device.Tap("Continue as Dana Demo");

        Assert.True(device.WaitFor("tabs:", Patience), device.Screen());
        Assert.True(_app.Get<IAuthorizationService>().IsUserLogged());
        Assert.DoesNotContain("users/login", _app.Server.Received.Skip(asked));
        device.Tap("More");
        // The More tab reports the offline state.
        Assert.True(device.WaitFor("Offline", Patience), device.Screen());
    }

    [Fact]
    public void ASettingOthersDependOnRebuildsTheSettings()
    {
        using var device = StartApp();
        device.Tap("Settings");
        Assert.True(device.WaitFor("Notifications ringtone:", Patience), device.Screen());

        // Turning the sound off removes the ringtone row that depends on it; turning it on again
        // rebuilds the list with that row restored.
        device.Tap("Notifications sound:");
        Assert.True(device.WaitUntil(screen => !screen.Contains("Notifications ringtone:"), Patience), device.Screen());
        Assert.Contains("[off] Notifications sound:", device.Screen());

        device.Tap("Notifications sound:");
        Assert.True(device.WaitFor("Notifications ringtone:", Patience), device.Screen());
        Assert.Contains("[on] Notifications sound:", device.Screen());
    }

    [Fact]
    public void LogoutWhileARecordSyncRunsShowsTheLoginPageAtOnceAndTheSyncDoesNotLogInAgain()
    {
        using var device = StartLoggedIn();
        // The held records update keeps the forced sync running while the user logs out.
        using var hold = HoldRecordUpdates();
        OpenFromMore(device, "Debug Mode", "Force sync CO records");
        device.Tap("Force sync CO records");
        Assert.True(hold.Reached.Wait(Patience), "the records sync did not ask for updates");
        device.Back();

        OpenFromMore(device, "Logout", "Are you sure?");
        device.Tap("Logout");
        Assert.True(device.WaitFor("(Sign in)", Patience), device.Screen());

        // Requests are counted after logout, so only what the released sync does afterwards is
        // checked for a new login.
        var asked = _app.Server.Received.Count;
        hold.Release();
        // The sync still finishes and reports its end, yet the login page stays and the service
        // reports no logged-in user.
        Assert.True(device.WaitFor("Sync CO records ended", Patience), device.Screen());
        Assert.Contains("(Sign in)", device.Screen());
        Assert.False(_app.Get<IAuthorizationService>().IsUserLogged());
        Assert.DoesNotContain("users/login", _app.Server.Received.Skip(asked));
    }

    /// <summary>
    /// Starts the app over this test's container without signing in, so it opens on the login page.
    /// </summary>
    private DeviceHost StartApp() => DeviceHost.Start(() => MauiProgram.CreateMauiApp(_app.Container));

    /// <summary>
    /// The app started with the sample user logged in (the login page itself is StartJobsTests').
    /// </summary>
    private DeviceHost StartLoggedIn()
    {
        // AppHost signs the sample user in; waiting for the tab line makes sure the shell is drawn
        // before a test taps anything.
        var device = _app.StartLoggedIn();
        Assert.True(device.WaitFor("tabs:", Patience), device.Screen());
        return device;
    }

    /// <summary>
    /// Opens the more menu's item and waits for the text it shows.
    /// </summary>
    private static void OpenFromMore(DeviceHost device, string item, string shows)
    {
        // Waiting for Logout shows that the More page is drawn before the item is tapped.
        device.Tap("More");
        Assert.True(device.WaitFor("Logout", Patience), device.Screen());
        device.Tap(item);
        Assert.True(device.WaitFor(shows, Patience), device.Screen());
    }

    /// <summary>
    /// The titles of the tabs on the screen.
    /// </summary>
    private static List<string> Tabs(string screen) =>
        screen.Split(Environment.NewLine).Single(line => line.StartsWith("tabs: ")).Substring("tabs: ".Length)
            .Split(" | ").Select(tab => tab.Trim('[', ']')).ToList();

    /// <summary>
    /// The list items on the screen as heading and value (their last line), in order.
    /// </summary>
    private static Dictionary<string, string> Rows(string screen)
    {
        // An item starts at a line beginning with a dash and a space and collects the following
        // lines indented by two spaces. For example, "- Login" then "  demo" gives Login → demo,
        // and a one-line item maps its heading to itself. A later item with the same heading
        // overwrites the earlier one.
        var rows = new Dictionary<string, string>();
        var item = new List<string>();
        // The appended "- " line flushes the last real item; the empty item it starts is never
        // stored.
        foreach (var line in screen.Split(Environment.NewLine).Append("- "))
        {
            if (line.StartsWith("- ") && item.Count > 0)
            {
                // The busy marker is dropped, so a step that is syncing still maps to its time
                // rather than to "(busy)".
                var texts = item.Where(text => text != "(busy)").ToList();
                rows[texts[0]] = texts[^1];
                item.Clear();
            }

            if (line.StartsWith("- "))
                item.Add(line[2..]);
            else if (item.Count > 0 && line.StartsWith("  "))
                item.Add(line.Trim());
        }

        return rows;
    }

    /// <summary>
    /// The value of a setting on the settings page.
    /// </summary>
    private static string Setting(string screen, string header) => Rows(screen).GetValueOrDefault(header);

    /// <summary>
    /// Holds the server's answer to the records sync's first question (custom_instances/updates)
    /// until released; the answer is then that no object has new records.
    /// </summary>
    private Hold HoldRecordUpdates()
    {
        // Hold owns both events. The handler sets Reached when the request arrives, then blocks
        // until Released is set or Patience runs out, whichever comes first.
        var hold = new Hold();
        _app.Server.Register("custom_instances/updates", _ =>
        {
            hold.Reached.Set();
            hold.Released.Wait(Patience);
            // The empty array is an update list naming no objects, so the sync ends without
            // fetching records.
            return Reply.Ok(new JArray());
        });
        return hold;
    }

    private sealed class Hold : IDisposable
    {
        public ManualResetEventSlim Reached { get; } = new();

        public ManualResetEventSlim Released { get; } = new();

        public void Release() => Released.Set();

        /// <summary>
        /// Dispose also releases, so a test that fails before calling Release does not keep the
        /// server's handler waiting for the full patience.
        /// </summary>
        public void Dispose() => Released.Set();
    }
}
