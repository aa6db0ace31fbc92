// Stand-in for Android.Provider.Settings: the device's Android ID, a stable 16-hex-digit value
// derived from this machine's id, and the default notification sound.
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            private static readonly string DeviceAndroidId = MakeAndroidId();

            /// <summary>
            /// The value stored under a name; only the Android ID is known here.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) =>
                name == AndroidId ? DeviceAndroidId : null;

            private static string MakeAndroidId()
            {
                const string machineIdFile = "/etc/machine-id";
                var machineId = File.Exists(machineIdFile)
                    ? File.ReadAllText(machineIdFile).Trim()
                    : global::System.Environment.MachineName;
                var hash = SHA256.HashData(Encoding.UTF8.GetBytes(machineId));
                return global::System.Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
            }
        }

        public static class System
        {
            public static Android.Net.Uri DefaultNotificationUri { get; } =
                Android.Net.Uri.Parse("content://settings/system/notification_sound");
        }
    }
}
