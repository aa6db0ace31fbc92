// Stand-ins for MAUI DeviceInfo and AppInfo: an Android 14 phone named after this machine, and the
// app as installed on it (package name and version code from the Android stand-in, version from the
// app's assembly).
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace Streamline.Device;

public sealed class DeviceInfoStandIn : IDeviceInfo
{
    public string Model => "Device stand-in";

    public string Manufacturer => "Streamline";

    public string Name => Environment.MachineName;

    public string VersionString => "14";

    public Version Version => new(14, 0);

    public DevicePlatform Platform => DevicePlatform.Android;

    public DeviceIdiom Idiom => DeviceIdiom.Phone;

    public DeviceType DeviceType => DeviceType.Virtual;
}

public sealed class AppInfoStandIn : IAppInfo
{
    private static readonly Version AppVersion = typeof(Streamline.Infrastructure.Storage.StorageManager).Assembly.GetName().Version;

    public string PackageName => Android.App.Application.Context.PackageName;

    public string Name => "Streamline";

    public string VersionString => AppVersion.ToString(3);

    public Version Version => AppVersion;

    public string BuildString =>
        Android.App.Application.Context.PackageManager.GetPackageInfo(PackageName, 0).LongVersionCode.ToString();

    public AppTheme RequestedTheme => AppTheme.Light;

    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;

    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    public void ShowSettingsUI()
    {
    }
}
