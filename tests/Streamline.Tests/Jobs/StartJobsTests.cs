using Streamline.Device;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Globals.States;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Configurators;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Configurators.Beans;

namespace Streamline.Tests.Jobs;

/// <summary>
/// The app's start on the device host (stubs/Device) over the container the tests build: with no
/// user logged in the window shows the login page, which logs in against stubs/Server as the
/// screen is touched.
/// </summary>
[Collection(DeviceCollection.Name)]
public class StartJobsTests : IDisposable
{
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);

    private readonly AppHost _app = new();

    public void Dispose() => _app.Dispose();

    [Fact]
    public void TheContainerResolvesEveryInterfaceStreamlineBuilderBinds()
    {
        var registrations = (System.Collections.IDictionary)typeof(TinyIoC.TinyIoCContainer)
            .GetField("_registrations", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .GetValue(TinyIoC.TinyIoCContainer.Current);
        var bound = registrations.Keys.Cast<(Type Type, string Name)>().Where(k => k.Type.IsInterface).ToList();

        Assert.True(bound.Count > 200, $"{bound.Count} bindings");
        Assert.All(bound, key => Assert.NotNull(TinyIoC.TinyIoCContainer.Current.Resolve(key.Type)));
    }

    /// <summary>
    /// Signing in on a new phone: the scheduled work the app starts syncs the metadata and the
    /// records, so the grids show their fields; logging out stops that work.
    /// </summary>
    [Fact]
    public void TheLoginPageShowsTheServersMessageAndLogsIn()
    {
        using var device = DeviceHost.Start(() => MauiProgram.CreateMauiApp(_app.Container));

        device.Type("Login", "demo");
        device.Type("Password", "wrong");
        device.Tap("Sign in");
        Assert.True(device.WaitFor("Incorrect login or password", Patience), device.Screen());

        using var loggedIn = new ManualResetEventSlim();
        _app.Get<IAuthorizationService>().LoginStateEvent += (_, args) =>
        {
            if (args.Value == Login.LoggedIn)
                loggedIn.Set();
        };
        device.Type("Password", "demo123");
        device.Tap("Sign in");
        Assert.True(loggedIn.Wait(Patience), device.Screen());
        Assert.True(device.WaitFor("- Head office" + Environment.NewLine + "  Category: Office", Patience), device.Screen());
        device.Tap("Work orders");
        Assert.True(device.WaitFor("- Replace air filters" + Environment.NewLine + "  Status: Open" + Environment.NewLine +
            "  Due date: 2025-03-20", Patience), device.Screen());
        var scheduler = _app.Get<ISchedulerConfigurator>();
        Assert.True(SpinWait.SpinUntil(() => scheduler.State == SchedulerStates.Running, Patience));
        Assert.Subset(_app.Server.Received.ToHashSet(), new HashSet<string>
            { "custom_objects/updates", "custom_instances/notifications", "users/position", "mobile_clients/latest" });

        device.Tap("More");
        Assert.True(device.WaitFor("Logout", Patience), device.Screen());
        device.Tap("Logout");
        device.Tap("Logout");
        Assert.True(device.WaitFor("(Sign in)", Patience), device.Screen());
        Assert.True(SpinWait.SpinUntil(() => scheduler.State == SchedulerStates.Stopped, Patience));
    }

    /// <summary>
    /// The user the server asks for a new password changes it on the login page and is signed in
    /// with it; logged out, a forgotten password is reset by e-mail, and the new password signs in.
    /// </summary>
    [Fact]
    public void TheLoginPageChangesTheAskedForPasswordAndResetsAForgottenOne()
    {
        using var device = SignInAsNewbie();

        ChangePassword(device, "start123", "New123!x", "New123!x");
        Assert.True(device.WaitFor("tabs:", Patience), device.Screen());
        device.Tap("More");
        Assert.True(device.WaitFor("Logout", Patience), device.Screen());
        device.Tap("Logout");
        device.Tap("Logout");

        Assert.True(device.WaitFor("(Forgot password?)", Patience), device.Screen());
        device.Tap("Forgot password?");
        device.Type("E-mail", "demo@example.com");
        device.Tap("OK");
        Assert.True(device.WaitFor("You will receive an email with instructions", Patience), device.Screen());
        Assert.Contains("demo@example.com", File.ReadAllText(Path.Combine(_app.ServerData, "outbox.json")));
        device.Tap("OK");

        device.Type("Password", "New123!x");
        device.Tap("Sign in");
        Assert.True(device.WaitFor("tabs:", Patience), device.Screen());
    }

    [Fact]
    public void AConfirmationThatDiffersShowsThePresentersFailureAndChangesNothing()
    {
        using var device = SignInAsNewbie();

        ChangePassword(device, "start123", "New123!x", "New123!y");
        Assert.True(device.WaitFor("New Password and Password confirmation are not the same", Patience), device.Screen());
        Assert.DoesNotContain("users/change_password", _app.Server.Received);
        Assert.Contains("\"start123\"", File.ReadAllText(Path.Combine(_app.ServerData, "accounts.json")));
    }

    /// <summary>
    /// The login page's SSO button opens the server's sign-on page in the phone's browser; the
    /// account's login and password there sign the user in to the tabs.
    /// </summary>
    [Fact]
    public void SsoSignsInThroughTheLoginPage()
    {
        using var device = OpenSsoPage();

        device.Type("Login", "demo");
        device.Type("Password", "demo123");
        device.Tap("Sign in");
        Assert.True(device.WaitFor("tabs:", Patience), device.Screen());
        Assert.True(_app.Get<IAuthorizationService>().IsUserLogged());
    }

    [Fact]
    public void AWrongPairOrBackOnTheSsoPageLeavesTheUserOnTheLoginPage()
    {
        using var device = OpenSsoPage();

        device.Type("Login", "demo");
        device.Type("Password", "wrong");
        device.Tap("Sign in");
        Assert.True(device.WaitFor("Incorrect login or password", Patience), device.Screen());
        device.Back();
        Assert.True(device.WaitUntil(screen => !screen.Contains("== browser"), Patience), device.Screen());
        Assert.Contains("(Log in over SSO)", device.Screen());
        Assert.False(_app.Get<IAuthorizationService>().IsUserLogged());
        Assert.DoesNotContain("users/login", _app.Server.Received);
    }

    /// <summary>
    /// The app started with the SSO URL pointed at the server's sign-on page, that page open.
    /// </summary>
    private DeviceHost OpenSsoPage()
    {
        _app.Get<ISsoSettings>().SsoCustomAuthUrl = _app.Server.Url + "pages/login_mc_sso";
        var device = DeviceHost.Start(() => MauiProgram.CreateMauiApp(_app.Container));
        device.Tap("Log in over SSO");
        Assert.True(device.WaitFor("# Single sign-on", Patience), device.Screen());
        return device;
    }

    private DeviceHost SignInAsNewbie()
    {
        var device = DeviceHost.Start(() => MauiProgram.CreateMauiApp(_app.Container));
        device.Type("Login", "newbie");
        device.Type("Password", "start123");
        device.Tap("Sign in");
        Assert.True(device.WaitFor("(Change password)", Patience), device.Screen());
        return device;
    }

    private static void ChangePassword(DeviceHost device, string oldPassword, string newPassword, string confirm)
    {
        device.Tap("Change password");
        foreach (var (prompt, text) in new[] { ("Old password", oldPassword), ("New password", newPassword), ("Confirm new password", confirm) })
        {
            Assert.True(device.WaitFor("!! " + prompt, Patience), device.Screen());
            device.Type(prompt, text);
            device.Tap("OK");
        }
    }
}
