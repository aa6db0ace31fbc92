// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res: the application
// context with the services, permissions, package data and resources the app asks it for. This
// machine has no SIM card and no raw resources, and the app's own package is the only one
// installed.
using System.Collections.Generic;

namespace Android.Content
{
    public class Context
    {
        public const string TelephonyService = "phone";
        public const string NotificationService = "notification";

        private readonly Dictionary<string, object> _services = new()
        {
            [TelephonyService] = new Android.Telephony.TelephonyManager(),
            [NotificationService] = new Android.App.NotificationManager(),
        };

        public string PackageName { get; } = "com.streamline.app";

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        /// <summary>
        /// The same service object for a name on every call, or null for a service this machine
        /// lacks.
        /// </summary>
        public object GetSystemService(string name) => _services.TryGetValue(name, out var service) ? service : null;

        /// <summary>
        /// Nothing has been granted at run time here, so READ_PHONE_STATE (the only permission the
        /// app checks this way) is denied.
        /// </summary>
        public Android.Content.PM.Permission CheckSelfPermission(string permission) => Android.Content.PM.Permission.Denied;
    }

    public class ContentResolver
    {
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }

        public int VersionCode { get; set; }

        public long LongVersionCode { get; set; }
    }

    public class PackageManager
    {
        /// <summary>
        /// Android's answer for a package that is not installed.
        /// </summary>
        public class NameNotFoundException : global::System.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }

        /// <summary>
        /// Only the app's own package is installed; it has version code 1.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != Android.App.Application.Context.PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionCode = 1, LongVersionCode = 1 };
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        /// <summary>
        /// 0, Android's "no such resource": the app ships no raw resources here.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => 0;
    }
}
