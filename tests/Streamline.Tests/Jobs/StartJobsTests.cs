using Streamline.Device;
using Streamline.Tests.Platform;
using Streamline.Tests.Support;
using Xunit;
using Zenralix.Interfaces.Components.Globals.States;
using Zenralix.Interfaces.Components.Services.Authorization;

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
    }
}
