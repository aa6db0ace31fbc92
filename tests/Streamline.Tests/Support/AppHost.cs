using Streamline.Device;
using Streamline.Infrastructure.Device;
using Streamline.Infrastructure.Location;
using Streamline.Infrastructure.Logging;
using Streamline.Infrastructure.Network;
using Streamline.Infrastructure.Persistence;
using Streamline.Infrastructure.Providers;
using Streamline.Infrastructure.Services;
using Streamline.Infrastructure.Storage;
using Streamline.Platforms.Android.Presentation.UI.Managers;
using Streamline.Presentation.UI.Interfaces;
using Zenralix.Implementations.Components.ApplicationSettings.Standard.Controllers;
using Zenralix.Implementations.Components.ApplicationSettings.Standard.Models;
using Zenralix.Implementations.Components.ApplicationSettings.Standard.Models.Dao;
using Zenralix.Implementations.Components.DbManager.SqLiteNetPcl;
using Zenralix.Implementations.Components.Logger.AppLoggersNLog;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Connection;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Parser;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.RequestParams;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.TransmissionManagers;
using Zenralix.Implementations.Components.NetworkStatuses.Standard.Controllers;
using Zenralix.Implementations.Components.NetworkStatuses.Standard.Models;
using Zenralix.Implementations.Components.Services.Authorization.Base;
using Zenralix.Implementations.Components.Services.Crypto.Standard;
using Zenralix.Implementations.Components.Services.CustomObjectSynchronisation.Standard;
using Zenralix.Implementations.Components.Services.ResourcesSynchronisation.Standard;
using Zenralix.Implementations.Components.TimeProviders.Standard;
using Zenralix.Implementations.Components.UserProfiles.Standard.Controllers;
using Zenralix.Implementations.Components.UserProfiles.Standard.Models;
using Zenralix.Implementations.Components.UserProfiles.Standard.Models.Dao;
using Zenralix.Implementations.Components.Users.Standard.Controllers;
using Zenralix.Implementations.Components.Users.Standard.Models;
using Zenralix.Implementations.Components.Users.Standard.Models.Dao;
using Zenralix.Implementations.DependencyInjection;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.ApplicationSettings.Models;
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Dao;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.DeviceManagers;
using Zenralix.Interfaces.Components.CommonComponents.IImageTransformDecorators;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Connection;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;
using Zenralix.Interfaces.Components.NetworkStatuses.Controllers;
using Zenralix.Interfaces.Components.NetworkStatuses.Models;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.Components.Services.Crypto;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation;
using Zenralix.Interfaces.Components.Services.ResourcesSynchronisation;
using Zenralix.Interfaces.Components.Services.Time;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.UserProfiles.Models;
using Zenralix.Interfaces.Components.UserProfiles.Models.Dao;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Components.Users.Controllers;
using Zenralix.Interfaces.Components.Users.Models;
using Zenralix.Interfaces.Components.Users.Models.Dao;
using Zenralix.Interfaces.DependencyInjection;
using Zenralix.Interfaces.Components.JsEnvironmentConstructors.Utils;

namespace Streamline.Tests.Support;

/// <summary>
/// The app as the job tests run it: the device services over a temp folder, stubs/Server on a
/// copy of its sample data, the settings pointed at that server, and the container filled with
/// the bindings StreamlineBuilder.Build writes for the parts under test, in its order.
/// </summary>
internal sealed partial class AppHost : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("streamline-app-").FullName;

    public AppHost()
    {
        DeviceServices.Install(Path.Combine(_folder, "device"));
        var data = Path.Combine(_folder, "server");
        Network.StubServerKit.CopySampleData(data);

        Server = new Streamline.StubServer.StubServer(data);
        var settings = new SettingDefaultUser
        {
            UseSecureConnection = false,
            Host = "127.0.0.1",
            Port = Server.Start().ToString(),
            SavePassword = true
        };
        Container = Build();
    }

    public Streamline.StubServer.StubServer Server { get; private set; }

    public IDependencyInjection Container { get; }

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

    public void Dispose()
    {
        Server.Dispose();
    }

    private static IDependencyInjection Build()
    {
        IDependencyInjection instance = new TinyDependencyInjection();
        instance.AddBinding(typeof(ILocationProvider), typeof(LocationProviderDroid));
        instance.AddBinding(typeof(ILocalNotificationsManager), typeof(LocalNotificationsManagerDroid));
        instance.AddBinding(typeof(ISettings), typeof(SettingDefaultUser));
        var settings = instance.Get<ISettings>();
        instance.AddBinding(typeof(IUserProfileSettings), settings);
        instance.AddBinding(typeof(IPhotosCompressionSettings), settings);
        instance.AddBinding(typeof(ISyncCoSettings), settings);
        instance.AddBinding(typeof(IConnectionCheckingSettings), settings);
        instance.AddBinding(typeof(IMapViewSettings), settings);
        instance.AddBinding(typeof(ILoggerSettings), settings);
        instance.AddBinding(typeof(ISearchBehaviourSettings), settings);
        instance.AddBinding(typeof(INotificationsSettings), settings);
        instance.AddBinding(typeof(ITranslationSettings), settings);
        instance.AddBinding(typeof(IDeviceSettings), settings);
        instance.AddBinding(typeof(ILocationSettings), settings);
        instance.AddBinding(typeof(ISsoSettings), settings);
        instance.AddBinding(typeof(ICertificatesSettings), settings);

        instance.AddBinding(typeof(IRemoteSettingsDao), typeof(RemoteSettingsDaoSqLiteNet));
        instance.AddBinding(typeof(IRemoteSettingsModel), typeof(RemoteSettingsModelStandard));
        instance.AddBinding(typeof(IRemoteSettingsController), typeof(RemoteSettingsControllerStandard));
        LoggerFactoryWrapper.LoggerFactory = new AppLoggerFactoryNLog(
            instance.Get<ILoggerSettings>(), Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        instance.AddBinding(typeof(IRemoteLogger), typeof(AppCenterLogger));

        instance.AddBinding(typeof(IInternetConnectionChecker), typeof(InternetConnectionChecker));
        instance.AddBinding(typeof(IL10NProvider), typeof(L10NProvider));
        instance.AddBinding(typeof(IStorageManager), typeof(StorageManager));
        instance.AddBinding(typeof(IImageTransformDecoratorFactory), typeof(ImageTransformDecoratorFactory));
        instance.AddBinding(typeof(IDeviceManager), typeof(DeviceManager));
        instance.AddBinding(typeof(IParser), typeof(ParserGeneral));
        instance.AddBinding(typeof(IParserFactory), typeof(ParserFactory));
        instance.AddBinding(typeof(IRequestParamsBuilder), typeof(RequestParamsBuilderJsonApi));
        instance.AddBinding(typeof(IRequestParamsData), typeof(RequestParamsData), false);
        instance.AddBinding(typeof(IFileTransmissionManager), typeof(FileTransmissionManager));
        instance.AddBinding(typeof(IDbManager), typeof(DbManagerSqLiteNetPcl));
        var dbManager = instance.Get<IDbManager>();
        instance.AddBinding(typeof(IDbConfig), dbManager);

        instance.AddBinding(typeof(IAuthorizationService), typeof(AuthorizationService));
        instance.AddBinding(typeof(IServerTimeConfig), settings);
        instance.AddBinding(typeof(IServerTimeProviderReadOnly), typeof(ServerTimeProviderTemp));
        instance.AddBinding(typeof(IServerTimeService), typeof(ServerTimeService));
        instance.AddBinding(typeof(ICustomObjectSynchronisationServiceExtended), typeof(CustomObjectSynchronisationService));
        instance.AddBinding(typeof(IResourcesSynchronisationService), typeof(ResourcesSynchronisationServiceStandard));
        instance.AddBinding(typeof(ICryptoService), typeof(CryptoService));

        instance.AddBinding(typeof(INetConnectionBuilder), typeof(NetConnectionBuilder));
        instance.AddBinding(typeof(INetConnection), typeof(NetConnection));
        instance.AddBinding(typeof(INetManager), typeof(NetManager));
        var netManager = instance.Get<INetManager>();
        instance.AddBinding(typeof(INetworkSettings), netManager);

        instance.AddBinding(typeof(INetworkStatusModel), typeof(NetworkStatusModelStandard));
        instance.AddBinding(typeof(INetworkStatusController), typeof(NetworkStatusControllerStandard));
        instance.AddBinding(typeof(IUserProfileDao), typeof(UserProfileDaoSqLiteNet));
        instance.AddBinding(typeof(IUserProfileModel), typeof(UserProfileModelStandard));
        var userProfileModel = instance.Get<IUserProfileModel>();
        instance.AddBinding(typeof(IUserProfileModelReadOnly), userProfileModel);
        instance.AddBinding(typeof(IUserProfileController), typeof(UserProfileControllerStandard));
        instance.AddBinding(typeof(IUserDao), typeof(UserDaoSqLiteNet));
        instance.AddBinding(typeof(IUsersConfig), settings);
        instance.AddBinding(typeof(IUserModel), typeof(UserModelStandard));
        instance.AddBinding(typeof(IUserController), typeof(UserControllerStandard));
        BindEvents(instance, settings);
        BindViewPresenters(instance);
        BindMetadata(instance, settings);
        BindUSchedulers(instance);
        BindRecords(instance, settings);
        BindMaps(instance, settings);
        BindScripts(instance);
        BindAppPresenters(instance, settings);

        instance.Get<IDbConfig>().UpdateDbConnection(instance.Get<ISettings>().Host);
        instance.ConstructJsEnvironmentBuilder();
        return instance;
    }
}
