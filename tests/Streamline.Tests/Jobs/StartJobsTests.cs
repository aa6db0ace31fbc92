using Streamline.Device;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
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
}
