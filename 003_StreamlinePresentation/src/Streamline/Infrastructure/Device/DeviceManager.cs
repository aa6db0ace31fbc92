/*
 * Supplies device and app facts on Android: an identifier, the subscriber ID, the mobile network
 * code, the package version code, a push token held in secure storage, display strings from MAUI,
 * vibration and a root check. The identifier comes from the platform's secure settings and falls
 * back to a GUID generated once and kept in preferences. Each native lookup goes through a private
 * getter that seeds a default and passes it by ref to an Impl method. For the identifier,
 * subscriber ID, MNC and version code, that method overwrites the default inside try/catch, so a
 * failure is written to the console and yields null, an empty string or zero instead of throwing.
 * The root check ORs five independent probes.
 */
using Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Java.IO;
using File = Java.IO.File;
using Zenralix.Interfaces.Components.CommonComponents.DeviceManagers;
using Application = Android.App.Application;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

using System;
using System.Globalization;
using System.Linq;

namespace Streamline.Infrastructure.Device
{
    public class DeviceManager : IDeviceManager
    {
        /// <summary>
        /// Secure-storage key under which the FcmToken property reads and writes its value.
        /// </summary>
        private const string KeyFcmToken = "firebase_token";
        /// <summary>
        /// Preferences key for the generated GUID; once written it is reused, so the fallback
        /// identifier stays the same until that stored value is removed.
        /// </summary>
        private const string KeyInstallationId = "app_installation_id";

        public string DeviceIdentifier 
        { 
            get
            {
                // The secure-settings ID wins; the installation GUID is used only when that lookup
                // returns null or throws. An empty string from the lookup is returned as is.
                return GetNativeDeviceId() ?? GetInstallationId();
            } 
        }

        /// <summary>
        /// Empty string when there is no telephony service, the phone-state permission is not
        /// granted, the platform returns null, or any call throws.
        /// </summary>
        public string SubscriberId
        {
            get => GetSubscriberId();
        }
        /// <summary>
        /// Zero when the operator string is missing, shorter than five characters, not numeric
        /// after its first three, or the lookup throws.
        /// </summary>
        public int Mnc
        {
            get => GetMnc();
        }
        public int VersionCode
        {
            get => GetVersionCode();
        }

        public string FcmToken
        {
            get
            {
                // Blocks the caller until secure storage answers; a missing key gives an empty
                // string, never null.
                var result = SecureStorage.GetAsync(KeyFcmToken).GetAwaiter().GetResult();
                return result ?? string.Empty;
            }
            set
            {
                    try
                    {
                        // Removes before setting. If the exception message contains
                        // "DuplicateItem", the remove-and-set pair is tried once more. Every other
                        // failure, including one on the retry, is only logged, so assigning the
                        // token never throws.
                        SecureStorage.Remove(KeyFcmToken);
                        SecureStorage.SetAsync(KeyFcmToken, value).GetAwaiter().GetResult();
                    }
                    catch (Exception ex) when (ex.Message.Contains("DuplicateItem"))
                    {
                        try
                        {
                            SecureStorage.Remove(KeyFcmToken);
                            SecureStorage.SetAsync(KeyFcmToken, value).GetAwaiter().GetResult();
                        }
                        catch (Exception retryEx)
                        {
                            System.Console.WriteLine($"Failed to set FCM token after retry: {retryEx.Message}");
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine($"Failed to set FCM token: {ex.Message}");
                    }
            }
        }

        public event System.EventHandler OnPermissionChanged;

        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        public bool IsBackgroundMode { get; set; } = false;

        public string Model => $"{DeviceInfo.Current.Manufacturer} {DeviceInfo.Current.Model}";
        public string OperatingSystem => $"{DeviceInfo.Current.Platform} {DeviceInfo.Current.VersionString}";
        public string Version => AppInfo.Current.VersionString;
        /// <summary>
        /// Any platform other than iOS reports "android".
        /// </summary>
        public string Platform => DeviceInfo.Current.Platform == DevicePlatform.iOS ? "ios" : "android";
        /// <summary>
        /// Checks for the uppercase H hour specifier, so a pattern like "HH:mm" gives true and
        /// "h:mm tt" gives false.
        /// </summary>
        public bool Is24HourFormat => CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H");

        /// <summary>
        /// The duration is in milliseconds. Devices without vibration are ignored, and any other
        /// failure is logged and swallowed.
        /// </summary>
        public void Vibrate(long duration)
        {
            try
            {
                Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(duration));
            }
            catch (FeatureNotSupportedException)
            {
                // Device doesn't support vibration, ignore silently
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Vibration failed: {ex.Message}");
            }
        }

        public bool IsDeviceJailbroken()
        {
            return CheckDeviceJailbroken();
        }

        private string GetInstallationId()
        {
            // On the first call nothing is stored, so a new GUID is created and saved; later calls
            // return that saved value.
            var id = Preferences.Get(KeyInstallationId, null);
            if (id == null)
            {
                id = Guid.NewGuid().ToString();
                Preferences.Set(KeyInstallationId, id);
            }
            return id;
        }
        /// <summary>
        /// Nothing in this class calls it; a subclass can use it to notify OnPermissionChanged
        /// subscribers.
        /// </summary>
        protected void RaiseOnPermissionChanged()
        {
            OnPermissionChanged?.Invoke(this, System.EventArgs.Empty);
        }

        private void GetNativeDeviceIdImpl(ref string result)
        {
            try
            {
                var context = Android.App.Application.Context;
                result = Android.Provider.Settings.Secure.GetString(
                    context.ContentResolver, 
                    Android.Provider.Settings.Secure.AndroidId
                );
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Failed to get Android ID: {ex.Message}");
                // Null here makes DeviceIdentifier fall back to the installation GUID.
                result = null;
            }
        }

        // Calls the native implementation
        private string GetNativeDeviceId()
        {
            string result = null;
            GetNativeDeviceIdImpl(ref result);
            return result;
        }

        private void GetSubscriberIdImpl(ref string result)
        {
            try
            {
                var context = Android.App.Application.Context;
                var telephonyManager = (Android.Telephony.TelephonyManager)context.GetSystemService(Android.Content.Context.TelephonyService)!;
                
                // A missing service and a denied permission both lead to the empty string, so
                // callers cannot tell them apart.
                if (telephonyManager != null && 
                    context.CheckSelfPermission( Android.Manifest.Permission.ReadPhoneState) == Permission.Granted)
                {
                    result = telephonyManager.SubscriberId ?? string.Empty;
                }
                else
                {
                    result = string.Empty;
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Failed to get SubscriberId: {ex.Message}");
                result = string.Empty;
            }
        }

        private string GetSubscriberId()
        {
            string result = string.Empty;
            GetSubscriberIdImpl(ref result);
            return result;
        }

        private void GetMncImpl(ref int result)
        {
            try
            {
                var context = Android.App.Application.Context;
                var telephonyManager = context.GetSystemService(Context.TelephonyService) as TelephonyManager;
                
                // NetworkOperator is the MCC followed by the MNC. The first three characters are
                // the MCC, so "12345" gives Substring(3) = "45", which becomes 45. A leading zero
                // is lost: "12305" becomes 5.
                if (telephonyManager?.NetworkOperator is { Length: >= 5 } networkOperator)
                {
                    if (int.TryParse(networkOperator.Substring(3), out int mnc))
                    {
                        result = mnc;
                        return;
                    }
                }
                result = 0;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Failed to get MNC: {ex.Message}");
                result = 0;
            }
        }

        private int GetMnc()
        {
            int result = 0;
            GetMncImpl(ref result);
            return result;
        }

        private void GetVersionCodeImpl(ref int result)
        {
            try
            {
                var context = Android.App.Application.Context;
                var packageInfo = context.PackageManager?.GetPackageInfo(context.PackageName ?? string.Empty, 0);
                
                if (packageInfo != null)
                {
                    // From API 28 the long version code is read and narrowed to int; older
                    // releases use the int VersionCode.
                    result = Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.P 
                        ? (int)packageInfo.LongVersionCode 
                        : packageInfo.VersionCode;
                }
                else
                {
                    result = 0;
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine($"Failed to get VersionCode: {ex.Message}");
                result = 0;
            }
        }

        private int GetVersionCode()
        {
            int result = 0;
            GetVersionCodeImpl(ref result);
            return result;
        }

        private void CheckDeviceJailbrokenImpl(ref bool result)
        {
            // The probes short-circuit, so the first one that returns true ends the check. Unlike
            // the other Impl methods, there is no try/catch here.
            result = CheckForSuBinary() ||
                    CheckForRootManagementApps() ||
                    CheckForDangerousProps() ||
                    CheckForBusyBox() ||
                    CheckTestKeys();
        }

        private bool CheckDeviceJailbroken()
        {
            bool result = false;
            CheckDeviceJailbrokenImpl(ref result);
            return result;
        }

        #region Root Detection Methods

        /// <summary>
        /// True if any file in this fixed list exists on the device.
        /// </summary>
        private static bool CheckForSuBinary()
        {
            string[] paths = {
                "/system/app/Superuser.apk", "/sbin/su", "/system/bin/su",
                "/system/xbin/su", "/data/local/xbin/su", "/data/local/bin/su",
                "/system/sd/xbin/su", "/system/bin/failsafe/su", "/data/local/su", "/su/bin/su"
            };

            return paths.Any(path => new File(path).Exists());
        }

        private static bool CheckForRootManagementApps()
        {
            string[] rootApps = {
                "com.noshufou.android.su", "com.noshufou.android.su.elite",
                "eu.chainfire.supersu", "com.koushikdutta.superuser",
                "com.thirdparty.superuser", "com.yellowes.su",
                "com.topjohnwu.magisk"
            };

            var packageManager = Application.Context.PackageManager;

            foreach (var app in rootApps)
            {
                try
                {
                    // The call throws when the package is not installed; a call that returns
                    // normally counts as installed and ends the search.
                    packageManager?.GetPackageInfo(app, 0);
                    return true;
                }
                catch
                {
                    // App not installed, continue
                }
            }
            return false;
        }

        private static bool CheckForDangerousProps()
        {
            try
            {
                // Runs getprop for ro.debuggable and reads only the first output line. "1" marks a
                // debuggable build; a null runtime, null process or any exception gives false.
                var runtime = Java.Lang.Runtime.GetRuntime();
                if (runtime == null) return false;

                var process = runtime.Exec(new[] { "/system/bin/getprop", "ro.debuggable" });
                if (process == null) return false;

                using var bufferedReader = new BufferedReader(new InputStreamReader(process.InputStream));
                return bufferedReader.ReadLine() == "1";
            }
            catch { return false; }
        }

        private static bool CheckForBusyBox()
        {
            string[] busyboxPaths = {
                "/system/xbin/busybox", "/system/bin/busybox", "/sbin/busybox"
            };
            // True if any of the listed busybox paths exists.
            return busyboxPaths.Any(path => new File(path).Exists());
        }

        private static bool CheckTestKeys()
        {
            try
            {
                var buildTags = Build.Tags;
                // Build tags that contain "test-keys" indicate a build signed with test keys; null
                // tags or an exception give false.
                return buildTags != null && buildTags.Contains("test-keys");
            }
            catch { return false; }
        }
        #endregion
    }
}
