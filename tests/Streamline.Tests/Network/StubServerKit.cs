using NLog;
using Newtonsoft.Json.Linq;
using Zenralix.Implementations.Components.Logger.AppLoggersNLog;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Connection;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Parser;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.RequestParams;
using Zenralix.Implementations.Components.UserProfiles.Standard.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker.Beans;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker.Event;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Streamline.Tests.Network;

/// <summary>
/// A StubServer on a temp copy of its sample data (server/) beside a client storage folder
/// (client/), and NetManagers built from the real network classes against it. Only what is not
/// network is stood in for, by the small classes below.
/// </summary>
internal sealed class StubServerKit : IDisposable
{
    /// <summary>
    /// Shared wait limit for tests that use the kit.
    /// </summary>
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

    /// <summary>
    /// A fresh folder per kit, so kits built at the same time never share server data or client
    /// files. Dispose deletes it.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "stub-" + Guid.NewGuid().ToString("N"));

    static StubServerKit()
    {
        // LoggerFactoryWrapper.LoggerFactory is static and shared by every test. ??= keeps a
        // factory another test has already set, so whichever sets it first wins.
        LoggerFactoryWrapper.LoggerFactory ??= new TestLoggerFactory();
    }

    public StubServerKit()
    {
        // The sample data has to be in place before the server is built on that folder.
        CopySampleData(Path.Combine(_folder, "server"));
        Server = new Streamline.StubServer.StubServer(Path.Combine(_folder, "server"));
        Server.Start();
        // Client storage sits beside the server folder, not inside it, so client files and server
        // data never mix.
        Storage = new FolderStorage(Path.Combine(_folder, "client"));
    }

    public Streamline.StubServer.StubServer Server { get; }

    public TestConnectionChecker Checker { get; } = new TestConnectionChecker();

    public FolderStorage Storage { get; }

    public NetManager CreateNetManager()
    {
        // Each call builds a new manager, but all of them share this kit's Server and Checker.
        // Changing Checker.Status or calling Announce affects every manager, including the
        // connection builder inside it.
        return new NetManager(
            new NetConnectionBuilder(Checker, null, null, null),
            new TestSettings { Port = Server.Port.ToString() },
            new RequestParamsBuilderJsonApi(),
            new TestLocation(),
            Checker,
            new TestLocation());
    }

    public static IRequestParamsData Request(string cmd, object parameters = null)
    {
        // Each request gets its own parser. With no parameters, the "params" entry is left out
        // rather than sent as null.
        var data = new RequestParamsData().Create();
        data.HttpCommand = cmd;
        data.Parser = new ParserFactory().Build();
        if (parameters != null)
        {
            data.AddHttpParams("params", parameters);
        }

        return data;
    }

    /// <summary>
    /// A session of the account, signed in through a NetManager of its own.
    /// </summary>
    public async Task<string> LoginAsync(string login, string password)
    {
        // The login runs on a throwaway manager, so a caller's manager has no session until the
        // caller assigns the returned one. Value<string> gives null if the reply has no "session"
        // field.
        var reply = await CreateNetManager().PerformRequestAsync(
            Request("users/login", new UserLoginStandard { Login = login, Password = password }));
        return reply.GetParsData<JObject>().Value<string>("session");
    }

    public void Dispose()
    {
        // The server is disposed before its folder is deleted, so it is no longer working on those
        // files.
        Server.Dispose();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// The stub server's sample data folder (copied beside the tests as StubServerData), copied to
    /// target so that the server can write to it.
    /// </summary>
    public static void CopySampleData(string target)
    {
        var source = Path.Combine(AppContext.BaseDirectory, "StubServerData");
        // AllDirectories keeps the subfolder layout. File.Copy does not overwrite, so target must
        // not already hold these files.
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(target, Path.GetRelativePath(source, file));
            // File.Copy does not create folders, so each file's folder is created first.
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }
    }
}

/// <summary>
/// The app's NLog loggers; with no NLog configuration they write nowhere.
/// </summary>
internal sealed class TestLoggerFactory : IAppLoggerFactory, ILoggerSettings
{
    /// <summary>
    /// Fatal keeps everything below Fatal from being logged.
    /// </summary>
    public AppLogLevel MinLogLevel { get; set; } = AppLogLevel.Fatal;
    public int KeepLogDays { get; set; }
    public string CurrentLogFileName => null;
    public string LogFileExtension => ".log";
    public IAppLogger GetLogger<T>() => GetLogger(typeof(T));
    /// <summary>
    /// Loggers are named by the type's short name, without its namespace.
    /// </summary>
    public IAppLogger GetLogger(Type type) => new AppLoggerNLog(this, LogManager.GetLogger(type.Name));
    public void CopyLogFileTo(string destination) { }
}

internal sealed class TestSettings : ISettings
{
    public event EventHandler SettingsChanged;
    /// <summary>
    /// Host, AdditionalPath and Port together point requests at the stub server on loopback. Port
    /// is set per kit from the server.
    /// </summary>
    public string Host { get; set; } = "http://127.0.0.1";
    public string AdditionalPath { get; set; } = "/api/v1/mc-proxy/";
    public string Port { get; set; }
    public string Proxy { get; set; }
    public string LogoImgPath => null;
    public bool UseSecureConnection { get; set; }
    public bool SavePassword { get; set; }
    public bool DebugMode { get; set; }
    /// <summary>
    /// 1048576 is 1024 × 1024, passed as text.
    /// </summary>
    public string PackageSize => "1048576";
    public void Save() { }
    public void PutSettings(string key, object curValue) { }
    /// <summary>
    /// Nothing is stored, so every lookup returns the caller's default.
    /// </summary>
    public object GetSettings(string key, object defaultValue) => defaultValue;
    public void LogAllNSUserDefaults(Action<string> logAction) { }
}

/// <summary>
/// Reports Status; Announce also raises the change the NetManager listens to.
/// </summary>
internal sealed class TestConnectionChecker : IInternetConnectionChecker
{
    public NetworkConnectionStatuses Status { get; set; } = NetworkConnectionStatuses.Online;
    public event EventHandler<NetworkConnectionStatusesArgs> ChangeInternetStatus;
    public event EventHandler<NetworkConnectionStatusesArgs> ChangeRemoteHostStatus;

    /// <summary>
    /// Status is set before the event is raised, so handlers that read Status see the new value.
    /// Setting Status directly changes what the checker reports but raises no event.
    /// </summary>
    public void Announce(NetworkConnectionStatuses status)
    {
        Status = status;
        ChangeInternetStatus?.Invoke(this, new NetworkConnectionStatusesArgs(status));
    }

    /// <summary>
    /// Every status except Offline counts as reachable.
    /// </summary>
    public bool IsHostReachable(string host) => Status != NetworkConnectionStatuses.Offline;
    public NetworkConnectionStatuses RemoteHostStatus() => Status;
    public NetworkConnectionStatuses InternetConnectionStatus() => Status;
    public NetworkConnectionStatuses LocalWifiConnectionStatus() => Status;
    public string NetworkType() => "test";
    public void SetAppMode(AppState mode) { }
    public bool IsReallyOnline() => Status != NetworkConnectionStatuses.Offline;
}

/// <summary>
/// A fixed place, and the server clock as the local one.
/// </summary>
internal sealed class TestLocation : ILocationProvider, IServerTimeProviderReadOnly
{
    public event EventHandler AuthorizationChangedEvent;
    public event EventHandler LocationUpdatedEvent;
    /// <summary>
    /// Local time is UtcNow, as opposed to the fixed clock some tests use.
    /// </summary>
    public DateTime CurrentTime => DateTime.UtcNow;
    public void RestartTracking() { }
    public void StopWork() { }
    /// <summary>
    /// A fixed point, the same on every call.
    /// </summary>
    public LocationPoint GetActualLocationPoint() => new LocationPoint(52.37, 4.89, 3, 10);
    public DateTime GetActualLocationPointTime() => DateTime.UtcNow;
    public bool IsGpsOn() => true;
    public bool IsGlsOn() => false;
    public bool IsMockLocationsAllowed() => false;
}

/// <summary>
/// App storage in a folder, names relative to it; only what FileTransmissionManager uses.
/// </summary>
internal sealed class FolderStorage : IStorageManager
{
    private readonly string _root;

    public FolderStorage(string root)
    {
        _root = root;
        Directory.CreateDirectory(root);
    }

    /// <summary>
    /// Path.Combine returns fileName unchanged if it is already an absolute path.
    /// </summary>
    public string GetAbsolutePath(string fileName) => Path.Combine(_root, fileName);
    public bool IsFileExist(string fileName) => File.Exists(GetAbsolutePath(fileName));
    public long GetFileSize(string fileName) => new FileInfo(GetAbsolutePath(fileName)).Length;
    public FileStream ReadFileStream(string fileName) => File.OpenRead(GetAbsolutePath(fileName));
    public byte[] ReadFile(string fileName) => File.ReadAllBytes(GetAbsolutePath(fileName));
    public void WriteFile(string fileName, byte[] data) => File.WriteAllBytes(GetAbsolutePath(fileName), data);

    /// <summary>
    /// The members below throw, so any use beyond the handful above fails the test at once.
    /// </summary>
    public long DatabaseSize => throw new NotSupportedException();
    public void CreateFile(string fileName) => throw new NotSupportedException();
    public void DeleteFile(string fileName) => throw new NotSupportedException();
    public void DeleteFolder(string path) => throw new NotSupportedException();
    public void DeleteFilesWithExtension(string path, string fileExtension) => throw new NotSupportedException();
    public void WriteFile(string fileName, string absolutePath) => throw new NotSupportedException();
    public void WriteFile(string absolutePath) => throw new NotSupportedException();
    public long CopyFile(string fileName, string copyFileName) => throw new NotSupportedException();
    public void MoveFile(string sourceFile, string destinationFileName) => throw new NotSupportedException();
    public void RenameFile(string sourceFile, string destinationFile) => throw new NotSupportedException();
    public string GetPathUnderAppData() => throw new NotSupportedException();
    public void AppendToFile(string fileName, byte[] data) => throw new NotSupportedException();
    public IList<string> GetDirectoryFiles(string path) => throw new NotSupportedException();
    public DateTime GetFileCreatedAt(string fileName) => throw new NotSupportedException();
    public long GetEmptyInternalStorageSize() => throw new NotSupportedException();
    public long GetEmptyExternalStorageSize() => throw new NotSupportedException();
    public string CreatePath(string fileName) => throw new NotSupportedException();
    public string GetFolderPath(string folder) => throw new NotSupportedException();
    public void CompressFile(string originalPath, string destinationZipPath) => throw new NotSupportedException();
    public void DecompressFile(string zipPath, string destinationPath) => throw new NotSupportedException();
}
