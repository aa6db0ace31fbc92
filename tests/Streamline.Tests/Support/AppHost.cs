using Newtonsoft.Json.Linq;
using Streamline.Device;
using Streamline.Infrastructure.Persistence;
using Xunit;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.Beans;
using Zenralix.Interfaces.Components.BaseComponents.BaseServices.CustomEventArgs;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation.EventsArgs;
using Zenralix.Interfaces.Components.Services.CustomRecordSynchronisation;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Configurators;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Configurators.Beans;
using Zenralix.Interfaces.DependencyInjection;

namespace Streamline.Tests.Support;

/// <summary>
/// The app as the job tests run it: the device services over a temp folder, stubs/Server on a
/// copy of its sample data, the settings pointed at that server, and the container that
/// StreamlineBuilder.Build makes.
/// </summary>
internal sealed class AppHost : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("streamline-app-").FullName;

    public AppHost()
    {
        DeviceServices.Install(DeviceFolder);
        var data = Path.Combine(_folder, "server");
        Network.StubServerKit.CopySampleData(data);

        Server = new Streamline.StubServer.StubServer(data);
        _ = new SettingDefaultUser
        {
            UseSecureConnection = false,
            Host = "127.0.0.1",
            Port = Server.Start().ToString(),
            SavePassword = true
        };
        Container = new Streamline.DI.StreamlineBuilder().Build();
    }

    public Streamline.StubServer.StubServer Server { get; private set; }

    public IDependencyInjection Container { get; private set; }

    /// <summary>
    /// The phone's folder: its preferences and the app's data.
    /// </summary>
    public string DeviceFolder => Path.Combine(_folder, "device");

    public string ServerData => Server.DataFolder;

    public T Get<T>() where T : class => Container.Get<T>();

    /// <summary>
    /// Starts the server again on its port and data: the sessions it had are gone.
    /// </summary>
    public void RestartServer()
    {
        var port = Server.Port;
        Server.Dispose();
        Server = new Streamline.StubServer.StubServer(ServerData);
        Server.Start(port);
    }

    /// <summary>
    /// The app as it starts again on the same phone: the device services read the device folder
    /// anew and StreamlineBuilder builds a new container.
    /// </summary>
    public void RestartApp()
    {
        DeviceServices.Install(DeviceFolder);
        Container = new Streamline.DI.StreamlineBuilder().Build();
    }

    /// <summary>
    /// Logs in as the sample user and runs the metadata sync to its end.
    /// </summary>
    public void LoginAndSyncMetadata()
    {
        Get<IAuthorizationService>().Login("demo", "demo123");
        SyncMetadata();
    }

    /// <summary>
    /// Logs in as the sample user and starts the app on the device, as it starts again with its
    /// user still logged in; waits until its scheduled work has synced the metadata and the records.
    /// </summary>
    public DeviceHost StartLoggedIn()
    {
        Get<IAuthorizationService>().Login("demo", "demo123");
        DeviceHost device = null;
        SyncRecords(() => Assert.True(SyncMetadata(() => device = DeviceHost.Start(() => MauiProgram.CreateMauiApp(Container)))));
        return device;
    }

    /// <summary>
    /// Runs the metadata sync (started by start, or by SyncCOResources) and waits for it: true when
    /// it finished, false when its object models step failed.
    /// </summary>
    public bool SyncMetadata(Action start = null)
    {
        var sync = Get<ICustomObjectSynchronisationServiceExtended>();
        var done = new TaskCompletionSource<bool>();
        void OnStop(object sender, CustomObjectSynchronisationServiceEventArgs args) => done.TrySetResult(true);
        void OnState(object sender, ServiceStatesArgs args)
        {
            if (args.Value.Any(s => s.Resource == ServiceStateResource.Models && s.State == ServiceStateValue.Error))
                done.TrySetResult(false);
        }

        sync.StopSynchronisationEvent += OnStop;
        sync.StateChangedEvent += OnState;
        try
        {
            (start ?? (() => sync.SyncCOResources()))();
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)), "the sync did not end");
            return done.Task.Result;
        }
        finally
        {
            sync.StopSynchronisationEvent -= OnStop;
            sync.StateChangedEvent -= OnState;
        }
    }

    /// <summary>
    /// Runs the record sync service's sync (started by start, or by SyncCustomRecords) and waits
    /// for its end.
    /// </summary>
    public void SyncRecords(Action start = null)
    {
        var service = Get<ICustomRecordSynchronisationService>();
        using var done = new ManualResetEventSlim();
        void OnStop(object sender, EventArgs args) => done.Set();
        service.StopSynchronisationEvent += OnStop;
        (start ?? service.SyncCustomRecords)();
        Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the records sync did not end");
        service.StopSynchronisationEvent -= OnStop;
    }

    /// <summary>
    /// A record as the server stores it, or null.
    /// </summary>
    public JObject ServerRecord(int coId, int id) =>
        (JObject)JObject.Parse(File.ReadAllText(Path.Combine(ServerData, "records", $"{coId}.json")))["records"]
            .FirstOrDefault(r => r.Value<int>("id") == id);

    public void Dispose()
    {
        // The scheduler that a signed-in app starts would go on syncing against the next test's
        // server; its start runs every job once before it stands, and a stop must follow that.
        var scheduler = Get<ISchedulerConfigurator>();
        if (Get<IAuthorizationService>() is { AfterLoginUserAction: not null } auth && auth.IsUserLogged())
            SpinWait.SpinUntil(() => scheduler.State == SchedulerStates.Running, TimeSpan.FromSeconds(60));
        scheduler.StopScheduler();
        Server.Dispose();
        try
        {
            Directory.Delete(_folder, true);
        }
        catch (IOException)
        {
        }
    }
}
