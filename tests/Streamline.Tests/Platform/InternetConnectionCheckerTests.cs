using System.Net;
using System.Net.Sockets;
using Streamline.Device;
using Streamline.Infrastructure.Network;
using Streamline.Infrastructure.Persistence;
using Streamline.StubServer;
using Xunit;
using Zenralix.Implementations.Components.Logger.AppLoggersNLog;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker.Beans;
using Zenralix.Interfaces.Components.Logger;

namespace Streamline.Tests.Platform;

/// <summary>
/// The connection checker probes the server the settings name (scheme, host and port), so the
/// stub server on a loopback port counts as reachable and a closed port as offline.
/// </summary>
[Collection(DeviceCollection.Name)]
public class InternetConnectionCheckerTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temp folder. xUnit builds a new instance for every test.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("streamline-device-").FullName;

    public InternetConnectionCheckerTests()
    {
        DeviceServices.Install(Path.Combine(_folder, "device"));
    }

    [Fact]
    public void ServerOnItsPortIsReachableAndClosedPortOffline()
    {
        var data = Path.Combine(_folder, "server");
        Streamline.Tests.Network.StubServerKit.CopySampleData(data);
        using var server = new Streamline.StubServer.StubServer(data);
        var port = server.Start();

        var settings = new SettingDefaultUser();
        // Keeps a factory that another test set first, for example the kit's TestLoggerFactory.
        LoggerFactoryWrapper.LoggerFactory ??= new AppLoggerFactoryNLog(settings,
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        settings.UseSecureConnection = false;
        settings.Host = "127.0.0.1";
        settings.RequestsCount = 2;
        settings.ResponseTimeout = 3;

        settings.Port = port.ToString();
        Assert.True(Probe(settings, c => c.IsReallyOnline()));

        // Nothing listens on this port, so a probe to it gets no server.
        settings.Port = ClosedPort().ToString();
        Assert.True(Probe(settings, c => c.RemoteHostStatus() == NetworkConnectionStatuses.Offline));
    }

    /// <summary>
    /// A checker probes on entering the background; waits up to 15 s for the expected status.
    /// </summary>
    private static bool Probe(SettingDefaultUser settings, Func<InternetConnectionChecker, bool> expected)
    {
        var checker = new InternetConnectionChecker(settings, settings);
        checker.SetAppMode(AppState.Background);
        try
        {
            // SpinUntil returns false when 15 s pass, so a status that never comes fails the
            // assert instead of hanging.
            return SpinWait.SpinUntil(() => expected(checker), TimeSpan.FromSeconds(15));
        }
        finally
        {
            // Runs even if the expected check throws.
            checker.SetAppMode(AppState.Foreground);
        }
    }

    private static int ClosedPort()
    {
        // Port 0 lets the system choose a free port. The listener is stopped at once, so that port
        // is very likely still free when the test probes it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        try
        {
            // An IOException, such as a file still held open, must not fail a test that has
            // already passed.
            Directory.Delete(_folder, true);
        }
        catch (IOException)
        {
        }
    }
}
