// The phone's device services for the app on this machine: installs a stand-in for each MAUI
// Essentials service the app uses that throws without a platform, through the service's internal
// SetDefault/SetCurrent hook (MainThread: SetCustomImplementation; Dispatcher: the public
// DispatcherProvider.SetCurrent). Everything lives in one device folder.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Streamline.Device;

public static class DeviceServices
{
    public static PreferencesStandIn Preferences { get; private set; }

    public static ConnectivityStandIn Connectivity { get; private set; }

    public static GeolocationStandIn Geolocation { get; private set; }

    public static VibrationStandIn Vibration { get; private set; }

    public static MainThreadStandIn MainThread { get; private set; }

    public static FileSystemStandIn FileSystem { get; private set; }

    public static FilePickerStandIn FilePicker { get; private set; }

    public static LauncherStandIn Launcher { get; private set; }

    public static ShareStandIn Share { get; private set; }

    public static WebAuthenticatorStandIn WebAuthenticator { get; private set; }

    /// <summary>
    /// Installs the device services, process-wide, over the folder: preferences.json, Documents/
    /// (the app's data folder) and cache/. The documents folder of .NET, where the app keeps its
    /// database and logs, is $HOME/Documents here and the app's data folder on Android; HOME is
    /// pointed at the device folder so that both are Documents/, as on the phone. Installing again
    /// (another device folder) replaces every service.
    /// </summary>
    public static void Install(string folder)
    {
        folder = Path.GetFullPath(folder);
        FileSystem = new FileSystemStandIn(Path.Combine(folder, "Documents"), Path.Combine(folder, "cache"));
        Environment.SetEnvironmentVariable("HOME", folder);

        Preferences = new PreferencesStandIn(Path.Combine(folder, "preferences.json"));
        Connectivity = new ConnectivityStandIn();
        Geolocation = new GeolocationStandIn();
        Vibration = new VibrationStandIn();
        DeviceServices.FilePicker = new FilePickerStandIn();
        DeviceServices.Launcher = new LauncherStandIn();
        DeviceServices.Share = new ShareStandIn();
        DeviceServices.WebAuthenticator = new WebAuthenticatorStandIn();
        MainThread?.Stop();
        MainThread = new MainThreadStandIn();

        SetHook(typeof(Microsoft.Maui.Storage.Preferences), "SetDefault", Preferences);
        SetHook(typeof(SecureStorage), "SetDefault", new SecureStorageStandIn());
        SetHook(typeof(Microsoft.Maui.Storage.FileSystem), "SetCurrent", FileSystem);
        SetHook(typeof(Microsoft.Maui.Networking.Connectivity), "SetCurrent", Connectivity);
        SetHook(typeof(DeviceInfo), "SetCurrent", new DeviceInfoStandIn());
        SetHook(typeof(AppInfo), "SetCurrent", new AppInfoStandIn());
        SetHook(typeof(Microsoft.Maui.Devices.Vibration), "SetDefault", Vibration);
        SetHook(typeof(Microsoft.Maui.Devices.Sensors.Geolocation), "SetDefault", Geolocation);
        SetHook(typeof(Microsoft.Maui.Storage.FilePicker), "SetDefault", DeviceServices.FilePicker);
        SetHook(typeof(Microsoft.Maui.ApplicationModel.Launcher), "SetDefault", DeviceServices.Launcher);
        SetHook(typeof(Microsoft.Maui.ApplicationModel.DataTransfer.Share), "SetDefault", DeviceServices.Share);
        SetHook(typeof(Microsoft.Maui.Authentication.WebAuthenticator), "SetDefault", DeviceServices.WebAuthenticator);
        typeof(Microsoft.Maui.ApplicationModel.MainThread)
            .GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, [(Func<bool>)(() => MainThread.IsCurrent), (Action<Action>)MainThread.Post]);
        DispatcherProvider.SetCurrent(new DispatcherProviderStandIn(new DispatcherStandIn(MainThread)));
    }

    private static void SetHook(Type service, string hook, object implementation) =>
        service.GetMethod(hook, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementation]);
}
