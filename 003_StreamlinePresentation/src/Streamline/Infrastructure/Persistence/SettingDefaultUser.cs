/*
 * Persists the app's server, user and feature settings through MAUI Preferences and exposes each
 * one as a typed property for the many settings interfaces the class implements. The constructor
 * fills a dictionary of fallback values that are returned when a key has never been stored, while
 * setters write straight to Preferences. Server-specific keys are prefixed with a normalized form
 * of Host, and user-specific keys with a normalized mix of LastLoggedUserName and that host
 * prefix. Host, UseSecureConnection and LastLoggedUserName therefore decide which stored entries
 * the per-server and per-user properties reach. Some setters notify listeners through
 * SettingsChanged, LocationSettingsChanged or a LanguageChangedMessage.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Maui.Storage;
using CommunityToolkit.Mvvm.Messaging;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.PositionTracking;
using Zenralix.Interfaces.Components.Services.Time;
using Zenralix.Interfaces.Components.SlSites.Models;
using Zenralix.Interfaces.Components.Users.Models;
using Zenralix.Interfaces.Components.UserProfiles.Models;
using Zenralix.Interfaces.Components.ActivityEvents.Models;
using Zenralix.Interfaces.Components.Services.Update;
using Streamline.Messages;

namespace Streamline.Infrastructure.Persistence;

/// <summary>
/// Default user settings class
/// Source: Interfaces ISettings
/// </summary>
public class SettingDefaultUser : ISettings, ISlSiteConfig, IActivityEventConfig, IUserProfileSettings,
    IPhotosCompressionSettings,
    ITabBarSettings, ISyncCoSettings, IServerTimeConfig, ISyncCiSettings, IPositionTrackingSettings,
    IConnectionCheckingSettings, IMapViewSettings, ILoggerSettings, IDeviceSettings, ISearchBehaviourSettings,
    INotificationsSettings, ITranslationSettings, IGlobalScriptsConfig, IUsersConfig, ILocationSettings,
    IUpdateServiceSettings, ISsoSettings, ICertificatesSettings
{
    /// <summary>
    /// Matches a string made only of digits, at least one; the Port setter uses it to accept or
    /// drop input.
    /// </summary>
    private const string OnlyNumbersPattern = @"^\d+$";
    private const string DefaultHost = "server.example";
    private const string DefaultAdditionalPath = "/api/v1/mc-proxy/";
    private const string DefaultPort = "443";
    private const string DefaultPackageSize = "1048576";
    private const string DefaultRingtone = "appointed";

    /// <summary>
    /// These strings are the Preferences keys themselves, so renaming one makes values saved under
    /// the old name unreachable.
    /// </summary>
    private const string KeyHost = "Host";
    private const string KeyAdditionalPath = "AdditionalPath";
    private const string KeyPort = "Port";
    private const string KeyDefaultDeviceIdentifier = "DefaultDeviceIdentifier";
    private const string KeyDefaultDeviceIdentifierSetting = "DefaultDeviceIdentifierSetting";
    private const string KeyIsFirstLogin = "IsFirstLogin";
    private const string KeyIsFirstSync = "IsFirstSync";
    private const string KeyLastLoggedUserId = "LastLoggedUserId";
    private const string KeyLastLoggedUserName = "LastLoggedUserName";
    private const string KeyLastLoggedTime = "LastLoggedTime";
    private const string KeyActivityEventHash = "ActivityEventHash";
    private const string KeySlSiteHash = "SLSiteHash";
    private const string KeyMaxSizeBiggerSide = "MaxSizeBiggerSide";
    private const string KeyPhotoResolutionQualityLevel = "PhotoResolutionQualityLevel";
    private const string KeyTabBarJson = "TabBarJson";
    private const string KeyCoMetaDataLastSync = "CoMetaDataLastSync";
    private const string KeyCoMetaDataLastBgSync = "CoMetaDataLastBgSync";
    private const string KeyMetaArchiveWasDownloaded = "MetaArchiveWasDownloaded";
    private const string KeySaveCompressedMetaArchive = "SaveCompressedMetaArchive";
    private const string KeySyncCoMetaArchive = "SyncCoMetaArchive";
    private const string KeyCoMetaCache = "CoMetaCache";
    private const string KeyStartSynchronization = "StartSynchronization";
    private const string KeyPackageSize = "PackageSize";
    private const string KeyUseSecureConnection = "UseSecureConnection";
    private const string KeySavePassword = "SavePassword";
    private const string KeyDebugMode = "DebugMode";
    private const string KeyBootTimeSec = "BootTimeSec";
    private const string KeyTimeOfLastPositionTracking = "TimeOfLastPositionTracking";
    private const string KeyCiLastSync = "CiLastSync";
    private const string KeyCiLastBgSync = "CiLastBgSync";
    private const string KeyNotCompletedCustomTaskId = "NotCompletedCustomTaskId";
    private const string KeyNotCompletedCustomTaskHashes = "NotCompletedCustomTaskHashes";
    private const string KeyNotCompletedCustomTaskStartDate = "NotCompletedCustomTaskStartDate";
    private const string KeyConnectionChecking = "ConnectionChecking";
    private const string KeyPingSize = "PingSize";
    private const string KeyRequestCount = "RequestCount";
    private const string KeyTtl = "Ttl";
    private const string KeyResponseTimeout = "ResponseTimeout";
    private const string KeyBadConnectionDataLoss = "BadConnectionDataLoss";
    private const string KeyOfflineConnectionDataLoss = "OfflineConnectionDataLoss";
    private const string KeyCertificatePinning = "CertificatePinning";
    private const string KeyMapTilesCaching = "MapTilesCaching";
    private const string KeyBgMapUpdating = "BgMapUpdating";
    private const string KeyMinLogLevel = "MinLogLevel";
    private const string KeyKeepLogDays = "KeepLogDays";
    private const string KeyVersionChangedOn = "VersionChangedOn";
    private const string KeyLastVersion = "LastVersion";
    private const string KeyNumberCharsPerformSearch = "NumberCharsPerformSearch";
    private const string KeyInputDelayPerformSearch = "InputDelayPerformSearch";
    private const string KeyStoragePeriod = "StoragePeriod";
    private const string KeyNotificationsUpdateInterval = "NotificationsUpdateInterval";
    private const string KeyToastDuration = "ToastDuration";
    private const string KeyNotificationsSoundEnabled = "NotificationsSoundEnabled";
    private const string KeyNotificationsRingtone = "NotificationsRingtone";
    private const string KeyDesiredAccuracy = "DesiredAccuracy";
    private const string KeyActivityType = "ActivityType";
    private const string KeyDistanceFilter = "DistanceFilter";
    private const string KeyLanguageAcronym = "LanguageAcronym";
    private const string DefaultLanguageAcronym = "en";
    private const string KeyGlobalScriptsHash = "GlobalScriptsHash";
    private const string KeyLastSkipTime = "LastSkipTime";
    private const string KeySsoCustomEnabled = "SsoCustomEnabled";
    private const string KeySsoCustomName = "SsoCustomName";
    private const string KeySsoCustomIcon = "SsoCustomIcon";
    private const string KeySsoCustomAuthUrl = "SsoCustomAuthUrl";
    private const string DefaultSsoCustomName = "Log in over SSO";
    private const string DefaultSsoCustomIcon = "lock";
    private const string DefaultSsoCustomAuthUrl = "https://server.example/pages/login_mc_sso";
    private const string KeyHideUserNamePassword = "HideUserNamePassword";
    private const string KeyForgotPassword = "ForgotPassword";
    private const string HttpsPrefix = "https://";
    private const string HttpPrefix = "http://";

    /// <summary>
    /// Fallback values by key, read by GetString, GetBool, GetInt and GetDouble when Preferences
    /// has no entry; a key missing here, or one holding a different type, falls back to an empty
    /// string, false, 0 or 0.0.
    /// </summary>
    private readonly Dictionary<string, object> _defaults = new();

    /// <summary>
    /// Registers fallbacks only and writes nothing to Preferences, so any stored value takes
    /// precedence, and a fresh install reads these defaults until a setter runs.
    /// </summary>
    public SettingDefaultUser()
    {
        SetDefaultStringBy(KeyHost, DefaultHost);
        SetDefaultStringBy(KeyAdditionalPath, DefaultAdditionalPath);
        SetDefaultStringBy(KeyPort, DefaultPort);
        SetDefaultBoolBy(KeyUseSecureConnection, true);
        SetDefaultBoolBy(KeyDefaultDeviceIdentifierSetting, false);
        SetDefaultStringBy(KeyDefaultDeviceIdentifier, string.Empty);
        SetDefaultBoolBy(KeyDebugMode, true);
        SetDefaultBoolBy(KeySavePassword, true);
        SetDefaultStringBy(KeyPackageSize, DefaultPackageSize);

        SetDefaultBoolBy(KeyConnectionChecking, true);
        SetDefaultIntBy(KeyBadConnectionDataLoss, 50);
        SetDefaultIntBy(KeyOfflineConnectionDataLoss, 75);
        SetDefaultBoolBy(KeyCertificatePinning, false);
        SetDefaultIntBy(KeyPingSize, 512);
        SetDefaultIntBy(KeyTtl, 64);
        SetDefaultIntBy(KeyRequestCount, 10);
        SetDefaultIntBy(KeyResponseTimeout, 4);

        SetDefaultBoolBy(KeyMapTilesCaching, true);
        SetDefaultBoolBy(KeyBgMapUpdating, false);

        // Log level, desired accuracy and activity type are kept as their description strings and
        // parsed back to enum values in their getters.
        SetDefaultStringBy(KeyMinLogLevel, AppLogLevel.Information.GetDescription());
        SetDefaultIntBy(KeyKeepLogDays, 7);

        SetDefaultIntBy(KeyNumberCharsPerformSearch, 3);
        SetDefaultIntBy(KeyInputDelayPerformSearch, 2);

        SetDefaultIntBy(KeyMaxSizeBiggerSide, 0);
        SetDefaultIntBy(KeyPhotoResolutionQualityLevel, 0);

        SetDefaultBoolBy(KeySyncCoMetaArchive, true);
        SetDefaultBoolBy(KeyCoMetaCache, true);
        SetDefaultIntBy(KeyStartSynchronization, 1);

        SetDefaultIntBy(KeyStoragePeriod, 168);

        SetDefaultIntBy(KeyNotificationsUpdateInterval, 15);
        SetDefaultIntBy(KeyToastDuration, 4);
        SetDefaultBoolBy(KeyNotificationsSoundEnabled, true);
        SetDefaultStringBy(KeyNotificationsRingtone, DefaultRingtone);

        SetDefaultStringBy(KeyLanguageAcronym, DefaultLanguageAcronym);

        SetDefaultIntBy(KeyNotCompletedCustomTaskId, -1);
        SetDefaultLongBy(KeyVersionChangedOn, -1L);

        SetDefaultStringBy(KeyDesiredAccuracy, AccuracyType.Hundred.GetDescription());
        SetDefaultStringBy(KeyActivityType, ActivityType.Fitness.GetDescription());
        SetDefaultDoubleBy(KeyDistanceFilter, 500.0);

        SetDefaultBoolBy(KeySsoCustomEnabled, true);
        SetDefaultStringBy(KeySsoCustomName, DefaultSsoCustomName);
        SetDefaultStringBy(KeySsoCustomIcon, DefaultSsoCustomIcon);
        SetDefaultStringBy(KeySsoCustomAuthUrl, DefaultSsoCustomAuthUrl);
        SetDefaultBoolBy(KeyHideUserNamePassword, false);
        SetDefaultBoolBy(KeyForgotPassword, true);
    }

    /// <summary>
    /// Raised synchronously after the Host, NotCompletedCustomTaskId, connection-checking and map
    /// setters write their value; the other setters do not raise it.
    /// </summary>
    public event EventHandler? SettingsChanged;

    public string Host
    {
        get
        {
            var protocolString = UseSecureConnection ? HttpsPrefix : HttpPrefix;
            var hostString = GetString(KeyHost);
            return protocolString + hostString;
        }
        set
        {
            if (TryBuildUnitaryUri(value, out string str))
            {
                Preferences.Set(KeyHost, str);
                // Raised after the write so handlers that read Host see the new value; from here
                // on the host prefix of every per-server and per-user key is different.
                RaiseSettingsChanged();
            }
        }
    }

    public string AdditionalPath
    {
        get => GetString(KeyAdditionalPath);
        set
        {
            // Builds "/" + value + "/", lowercases it and collapses each run of slashes into one,
            // so "Api//V1" becomes "/api/v1/".
            var regex = new Regex("/+");
            string str = regex.Replace(("/" + value + "/").ToLower(), "/");
            // An empty or null value reduces to a single "/", which is stored as "" so that no
            // lone slash is kept.
            str = ((str.Length > 1) ? str : "");
            // Unlike Host, this setter raises no SettingsChanged.
            Preferences.Set(KeyAdditionalPath, str);
        }
    }

    public string Port
    {
        get => GetString(KeyPort);
        set
        {
            // Non-digit input such as "80a" or "" is silently ignored and the previous port stays;
            // a null value makes IsMatch throw ArgumentNullException.
            var regex = new Regex(OnlyNumbersPattern);
            if (!regex.IsMatch(value))
                return;
            Preferences.Set(KeyPort, value);
        }
    }

    public string Proxy { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

    public string LogoImgPath => throw new NotImplementedException();

    public bool DebugMode
    {
        get => GetBool(KeyDebugMode);
        set => Preferences.Set(KeyDebugMode, value);
    }

    public string PackageSize
    {
        get => GetString(KeyPackageSize);
        set => Preferences.Set(KeyPackageSize, value);
    }

    public bool UseSecureConnection
    {
        get => GetBool(KeyUseSecureConnection);
        set => Preferences.Set(KeyUseSecureConnection, value);
    }

    public bool SavePassword
    {
        get => GetBool(KeySavePassword);
        set => Preferences.Set(KeySavePassword, value);
    }

    public void Save()
    {
    }

    /// <summary>
    /// Chooses the Preferences overload from the value's runtime type, and a null value deletes the
    /// key instead of storing anything.
    /// </summary>
    public void PutSettings(string key, object value)
    {
        switch (value)
        {
            case null:
                Preferences.Remove(key);
                break;
            case string s:
                Preferences.Set(key, s);
                break;
            case bool b:
                Preferences.Set(key, b);
                break;
            case int i:
                Preferences.Set(key, i);
                break;
            case long l:
                // Longs are stored as double, the same form the long properties of this class use,
                // so GetSettings with a long default reads them back; they round-trip exactly only
                // while their magnitude stays within 2^53.
                Preferences.Set(key, (double)l);
                break;
            case double d:
                Preferences.Set(key, d);
                break;
            case float f:
                Preferences.Set(key, f);
                break;
            // Any other type, such as DateTime or a custom object, throws NotSupportedException.
            default:
                throw new NotSupportedException($"Type {value.GetType()} is not supported for settings.");
        }
    }

    /// <summary>
    /// Returns defaultValue when the key is absent; otherwise it reads with the overload that
    /// matches defaultValue's runtime type, so callers must pass a default of the same type the
    /// value was written with.
    /// </summary>
    public object GetSettings(string key, object defaultValue)
    {
        try
        {
            if (!Preferences.ContainsKey(key))
                return defaultValue;

            // A default of any other type, including null, reads the entry as a string, so the
            // result is then a string rather than the default's type; a long default reads the
            // double written by PutSettings and truncates it.
            return defaultValue switch
            {
                string s => Preferences.Get(key, defaultValue as string ?? ""),
                bool b => Preferences.Get(key, b),
                int i => Preferences.Get(key, i),
                long l => (long)Preferences.Get(key, (double)l),
                double d => Preferences.Get(key, d),
                float f => Preferences.Get(key, f),
                _ => Preferences.Get(key, defaultValue?.ToString() ?? "")
            };
        }
        catch (Exception)
        {
            // Any exception thrown by the read is swallowed and defaultValue is returned in its
            // place.
            return defaultValue;
        }
    }

    /// <summary>
    /// Writes eight settings through their getters, so Host appears with its scheme and unset keys
    /// show their defaults; a null logAction makes every call here do nothing.
    /// </summary>
    public void LogAllNSUserDefaults(Action<string>? logAction)
    {
        logAction?.Invoke("Key: Host, Value: " + Host);
        logAction?.Invoke("Key: Port, Value: " + Port);
        logAction?.Invoke("Key: AdditionalPath, Value: " + AdditionalPath);
        logAction?.Invoke($"Key: {KeyUseSecureConnection}, Value: {UseSecureConnection}");
        logAction?.Invoke($"Key: {KeyDebugMode}, Value: {DebugMode}");
        logAction?.Invoke($"Key: {KeySavePassword}, Value: {SavePassword}");
        logAction?.Invoke("Key: PackageSize, Value: " + PackageSize);
        logAction?.Invoke("Key: LanguageAcronym, Value: " + LanguageAcronym);
    }

    public string SlSiteHash
    {
        get => Preferences.Get(PrefixForHost + KeySlSiteHash, "");
        set => Preferences.Set(PrefixForHost + KeySlSiteHash, value);
    }

    public string ActivityEventHash
    {
        get => Preferences.Get(PrefixForHost + KeyActivityEventHash, "");
        set => Preferences.Set(PrefixForHost + KeyActivityEventHash, value);
    }

    public string DefaultDeviceIdentifier
    {
        get => GetString(KeyDefaultDeviceIdentifier);
        set => Preferences.Set(KeyDefaultDeviceIdentifier, value);
    }

    public bool IsFirstLogin
    {
        // The key is recomputed on every access, so it follows whichever user name and host are
        // current at the time of the call.
        get
        {
            // A user seen for the first time on a host reads true until the setter stores a value
            // under that user and host.
            SetDefaultBoolBy(PrefixForUser + KeyIsFirstLogin, true);
            return Preferences.Get(PrefixForUser + KeyIsFirstLogin, true);
        }
        set => Preferences.Set(PrefixForUser + KeyIsFirstLogin, value);
    }

    public bool IsFirstSync
    {
        get
        {
            SetDefaultBoolBy(PrefixForUser + KeyIsFirstSync, true);
            return Preferences.Get(PrefixForUser + KeyIsFirstSync, true);
        }
        set => Preferences.Set(PrefixForUser + KeyIsFirstSync, value);
    }

    public int LastLoggedUserId
    {
        // LastLoggedUserId and LastLoggedUserName are kept per host, and PrefixForUser is built
        // from LastLoggedUserName, so setting the name switches every per-user property to another
        // set of keys.
        get => Preferences.Get(PrefixForHost + KeyLastLoggedUserId, 0);
        set => Preferences.Set(PrefixForHost + KeyLastLoggedUserId, value);
    }

    public string LastLoggedUserName
    {
        get => Preferences.Get(PrefixForHost + KeyLastLoggedUserName, "");
        set => Preferences.Set(PrefixForHost + KeyLastLoggedUserName, value);
    }

    public long LastLoggedTime
    {
        // Not prefixed, so one value is shared by all hosts and users; stored as double like every
        // long in this class.
        get => (long)Preferences.Get(KeyLastLoggedTime, 0.0);
        set => Preferences.Set(KeyLastLoggedTime, (double)value);
    }

    public bool DefaultDeviceIdentifierSetting
    {
        get => GetBool(KeyDefaultDeviceIdentifierSetting);
        set => Preferences.Set(KeyDefaultDeviceIdentifierSetting, value);
    }

    public int MaxSizeBiggerSide
    {
        get => GetInt(KeyMaxSizeBiggerSide);
        set => Preferences.Set(KeyMaxSizeBiggerSide, value);
    }

    public int PhotoResolutionQualityLevel
    {
        get => GetInt(KeyPhotoResolutionQualityLevel);
        set => Preferences.Set(KeyPhotoResolutionQualityLevel, value);
    }

    public string TabBarJson
    {
        get => Preferences.Get(PrefixForUser + KeyTabBarJson, "");
        set => Preferences.Set(PrefixForUser + KeyTabBarJson, value);
    }

    public long TimeOfLastSync
    {
        // 0 when this user has never synced on this host; the background and CI sync timestamps
        // follow the same rule.
        get => (long)Preferences.Get(PrefixForUser + KeyCoMetaDataLastSync, 0.0);
        set => Preferences.Set(PrefixForUser + KeyCoMetaDataLastSync, (double)value);
    }

    public long TimeOfLastBgSync
    {
        get => (long)Preferences.Get(PrefixForUser + KeyCoMetaDataLastBgSync, 0.0);
        set => Preferences.Set(PrefixForUser + KeyCoMetaDataLastBgSync, (double)value);
    }

    public IList<int> CoIds => throw new NotImplementedException();

    public bool IsMetaArchiveWasDownloaded
    {
        // Unlike most flags, this getter does not consult the defaults table and reads false until
        // it is set.
        get => Preferences.Get(PrefixForUser + KeyMetaArchiveWasDownloaded, defaultValue: false);
        set => Preferences.Set(PrefixForUser + KeyMetaArchiveWasDownloaded, value);
    }

    public bool SaveCompressedMetaArchive
    {
        get => GetBool(KeySaveCompressedMetaArchive);
        set => Preferences.Set(KeySaveCompressedMetaArchive, value);
    }

    public bool SyncCoMetaArchive
    {
        get => GetBool(KeySyncCoMetaArchive);
        set => Preferences.Set(KeySyncCoMetaArchive, value);
    }

    public bool CoMetaCache
    {
        get => GetBool(KeyCoMetaCache);
        set => Preferences.Set(KeyCoMetaCache, value);
    }

    public int StartSynchronization
    {
        get => GetInt(KeyStartSynchronization);
        set => Preferences.Set(KeyStartSynchronization, value);
    }

    public long BootTimeSec
    {
        get => (long)Preferences.Get(KeyBootTimeSec, 0.0);
        set => Preferences.Set(KeyBootTimeSec, (double)value);
    }

    public long TimeOfLastPositionTracking
    {
        get => (long)Preferences.Get(PrefixForUser + KeyTimeOfLastPositionTracking, 0.0);
        set => Preferences.Set(PrefixForUser + KeyTimeOfLastPositionTracking, (double)value);
    }

    public long TimeOfLastCiSync
    {
        get => (long)Preferences.Get(PrefixForUser + KeyCiLastSync, 0.0);
        set => Preferences.Set(PrefixForUser + KeyCiLastSync, (double)value);
    }

    public long TimeOfLastCiBgSync
    {
        get => (long)Preferences.Get(PrefixForUser + KeyCiLastBgSync, 0.0);
        set => Preferences.Set(PrefixForUser + KeyCiLastBgSync, (double)value);
    }

    public int NotCompletedCustomTaskId
    {
        // -1 when no value is stored for the current user and host.
        get => Preferences.Get(PrefixForUser + KeyNotCompletedCustomTaskId, -1);
        set
        {
            Preferences.Set(PrefixForUser + KeyNotCompletedCustomTaskId, value);
            // Raised after the write so listeners see the new id.
            RaiseSettingsChanged();
        }
    }

    public string NotCompletedCustomTaskHashes
    {
        get => Preferences.Get(PrefixForUser + KeyNotCompletedCustomTaskHashes, "");
        set => Preferences.Set(PrefixForUser + KeyNotCompletedCustomTaskHashes, value);
    }

    public long NotCompletedCustomTaskStartDate
    {
        get => (long)Preferences.Get(PrefixForUser + KeyNotCompletedCustomTaskStartDate, 0.0);
        set => Preferences.Set(PrefixForUser + KeyNotCompletedCustomTaskStartDate, (double)value);
    }

    public bool ConnectionChecking
    {
        get => GetBool(KeyConnectionChecking);
        set
        {
            // Each connection-checking setter writes first and then raises SettingsChanged, even
            // when the value has not changed.
            Preferences.Set(KeyConnectionChecking, value);
            RaiseSettingsChanged();
        }
    }

    public int PingSize
    {
        get => GetInt(KeyPingSize);
        set
        {
            Preferences.Set(KeyPingSize, value);
            RaiseSettingsChanged();
        }
    }

    public int RequestsCount
    {
        get => GetInt(KeyRequestCount);
        set
        {
            Preferences.Set(KeyRequestCount, value);
            RaiseSettingsChanged();
        }
    }

    public int Ttl
    {
        get => GetInt(KeyTtl);
        set
        {
            Preferences.Set(KeyTtl, value);
            RaiseSettingsChanged();
        }
    }

    public int ResponseTimeout
    {
        get => GetInt(KeyResponseTimeout);
        set
        {
            Preferences.Set(KeyResponseTimeout, value);
            RaiseSettingsChanged();
        }
    }

    public int BadConnectionDataLoss
    {
        get => GetInt(KeyBadConnectionDataLoss);
        set
        {
            Preferences.Set(KeyBadConnectionDataLoss, value);
            RaiseSettingsChanged();
        }
    }

    public int OfflineConnectionDataLoss
    {
        get => GetInt(KeyOfflineConnectionDataLoss);
        set
        {
            Preferences.Set(KeyOfflineConnectionDataLoss, value);
            RaiseSettingsChanged();
        }
    }

    public bool CertificatePinning
    {
        get => GetBool(KeyCertificatePinning);
        set
        {
            Preferences.Set(KeyCertificatePinning, value);
            RaiseSettingsChanged();
        }
    }

    public bool MapTilesCaching
    {
        get => GetBool(KeyMapTilesCaching);
        set
        {
            Preferences.Set(KeyMapTilesCaching, value);
            RaiseSettingsChanged();
        }
    }

    public bool BgMapUpdating
    {
        get => GetBool(KeyBgMapUpdating);
        set
        {
            Preferences.Set(KeyBgMapUpdating, value);
            RaiseSettingsChanged();
        }
    }

    public AppLogLevel MinLogLevel
    {
        get
        {
            string minLogLevelString = GetString(KeyMinLogLevel);
            // An empty stored string falls back to Debug, while a key that was never written
            // yields the Information default from the table.
            return !string.IsNullOrEmpty(minLogLevelString) ? minLogLevelString.GetValueFromDescription<AppLogLevel>() : AppLogLevel.Debug;
        }
        set
        {
            // A level whose description is empty is ignored, because an empty stored string would
            // read back as Debug.
            if (string.IsNullOrEmpty(value.GetDescription()))
                return;
            Preferences.Set(KeyMinLogLevel, value.GetDescription());
        }
    }

    public int KeepLogDays
    {
        get => GetInt(KeyKeepLogDays);
        set => Preferences.Set(KeyKeepLogDays, value);
    }

    public long VersionChangedOn
    {
        // -1 until first set; this getter supplies its own fallback instead of using the table.
        get => (long)Preferences.Get(KeyVersionChangedOn, -1.0);
        set => Preferences.Set(KeyVersionChangedOn, (double)value);
    }

    public string LastVersion
    {
        get => Preferences.Get(KeyLastVersion, "");
        set => Preferences.Set(KeyLastVersion, value);
    }

    public int NumberCharsPerformSearch
    {
        get => GetInt(KeyNumberCharsPerformSearch);
        set => Preferences.Set(KeyNumberCharsPerformSearch, value);
    }

    public int InputDelayPerformSearch
    {
        get => GetInt(KeyInputDelayPerformSearch);
        set => Preferences.Set(KeyInputDelayPerformSearch, value);
    }

    public int StoragePeriod
    {
        get => GetInt(KeyStoragePeriod);
        set => Preferences.Set(KeyStoragePeriod, value);
    }

    public int UpdateInterval
    {
        get => GetInt(KeyNotificationsUpdateInterval);
        set => Preferences.Set(KeyNotificationsUpdateInterval, value);
    }

    public int ToastDuration
    {
        get => GetInt(KeyToastDuration);
        set => Preferences.Set(KeyToastDuration, value);
    }

    public bool NotificationsSoundEnabled
    {
        get => GetBool(KeyNotificationsSoundEnabled);
        set => Preferences.Set(KeyNotificationsSoundEnabled, value);
    }

    public string NotificationsRingtone
    {
        get => GetString(KeyNotificationsRingtone);
        set => Preferences.Set(KeyNotificationsRingtone, value);
    }

    public string LanguageAcronym
    {
        get => GetString(KeyLanguageAcronym);
        set
        {
            // The old value is read before the write so that the message goes out only on a real
            // change, and the write happens before sending so recipients that read LanguageAcronym
            // see the new value.
            var previous = GetString(KeyLanguageAcronym);
            Preferences.Set(KeyLanguageAcronym, value);
            if (previous != value)
            {
                // Sent through the default WeakReferenceMessenger, which holds its recipients
                // weakly.
                WeakReferenceMessenger.Default.Send(new LanguageChangedMessage(value));
            }
        }
    }

    public string Hash
    {
        // Global scripts hash, kept per host like the site and activity event hashes.
        get => Preferences.Get(PrefixForHost + KeyGlobalScriptsHash, "");
        set => Preferences.Set(PrefixForHost + KeyGlobalScriptsHash, value);
    }

    /// <summary>
    /// Kept only in memory on this instance, not in Preferences, so it is null after a restart
    /// until it is assigned again.
    /// </summary>
    public string? UsersHash { get; set; }

    /// <summary>
    /// Raised by the DesiredAccuracy, ActivityType and DistanceFilter setters, separately from
    /// SettingsChanged.
    /// </summary>
    public event EventHandler? LocationSettingsChanged;

    public AccuracyType DesiredAccuracy
    {
        get
        {
            string desiredAccuracyString = GetString(KeyDesiredAccuracy);
            // Empty stored text falls back to Hundred, the same value the defaults table holds for
            // this key.
            return !string.IsNullOrEmpty(desiredAccuracyString) ? desiredAccuracyString.GetValueFromDescription<AccuracyType>() : AccuracyType.Hundred;
        }
        set
        {
            // Same guard as MinLogLevel: a value with no description is dropped and listeners are
            // not notified.
            if (string.IsNullOrEmpty(value.GetDescription()))
                return;
            Preferences.Set(KeyDesiredAccuracy, value.GetDescription());
            RaiseLocationSettingsChanged();
        }
    }
    public ActivityType ActivityType
    {
        get
        {
            string activityTypeString = GetString(KeyActivityType);
            return !string.IsNullOrEmpty(activityTypeString) ? activityTypeString.GetValueFromDescription<ActivityType>() : ActivityType.Fitness;
        }
        set
        {
            if (string.IsNullOrEmpty(value.GetDescription()))
                return;
            Preferences.Set(KeyActivityType, value.GetDescription());
            RaiseLocationSettingsChanged();
        }
    }
    public double DistanceFilter
    {
        get => GetDouble(KeyDistanceFilter);
        set
        {
            // Stored as a double with no range check, and listeners are notified after each write.
            Preferences.Set(KeyDistanceFilter, value);
            RaiseLocationSettingsChanged();
        }
    }

    public long LastSkipTime
    {
        // Global across hosts and users, and 0 until set.
        get => (long)Preferences.Get(KeyLastSkipTime, 0.0);
        set => Preferences.Set(KeyLastSkipTime, (double)value);
    }

    public bool SsoCustomEnabled
    {
        get => GetBool(KeySsoCustomEnabled);
        set => Preferences.Set(KeySsoCustomEnabled, value);
    }

    public string SsoCustomName
    {
        get => GetString(KeySsoCustomName);
        set => Preferences.Set(KeySsoCustomName, value);
    }

    public string SsoCustomIcon
    {
        get => GetString(KeySsoCustomIcon);
        set => Preferences.Set(KeySsoCustomIcon, value);
    }

    public string SsoCustomAuthUrl
    {
        get => GetString(KeySsoCustomAuthUrl);
        set => Preferences.Set(KeySsoCustomAuthUrl, value);
    }

    public bool HideUserNamePassword
    {
        get => GetBool(KeyHideUserNamePassword);
        set => Preferences.Set(KeyHideUserNamePassword, value);
    }

    public bool ForgotPassword
    {
        get => GetBool(KeyForgotPassword);
        set => Preferences.Set(KeyForgotPassword, value);
    }

    private static readonly string[] DefaultPinnedCertificates =
    {
        "41c0d0f6867abd275b728d0eb068ec20a2286f646b82200c5c7effcc7ebbca1f",
    };

    /// <summary>
    /// Returns the same static array on every call, so any write a caller makes into it is seen by
    /// all later callers.
    /// </summary>
    public string[] PinnedCertificates => DefaultPinnedCertificates;

    private static bool TryBuildUnitaryUri(string wrongUri, out string uri)
    {
        try
        {
            uri = new UriBuilder(wrongUri).Uri.Host;
            return true;
        }
        catch (Exception)
        {
            // Input that UriBuilder rejects yields false and an empty string, and the caller then
            // skips the write.
            uri = string.Empty;
            return false;
        }
    }

    /// <summary>
    /// The SetDefault helpers overwrite any earlier entry for the same key, so the last
    /// registration wins.
    /// </summary>
    private void SetDefaultBoolBy(string boolTag, bool defaultBoolValue) => _defaults[boolTag] = defaultBoolValue;
    private void SetDefaultIntBy(string intTag, int defaultIntValue) => _defaults[intTag] = defaultIntValue;
    private void SetDefaultStringBy(string strTag, string defaultStrValue) => _defaults[strTag] = defaultStrValue;
    private void SetDefaultLongBy(string longTag, long defaultLongValue) => _defaults[longTag] = defaultLongValue;
    private void SetDefaultDoubleBy(string doubleTag, double defaultDoubleValue) => _defaults[doubleTag] = defaultDoubleValue;
    /// <summary>
    /// The fallback handed to Preferences comes from the table; when the table holds a different
    /// type for the key, the typed default (empty, false, 0) is used instead.
    /// </summary>
    private string GetString(string key) => Preferences.Get(key, _defaults.TryGetValue(key, out var v) ? (v as string ?? "") : "");
    private bool GetBool(string key) => Preferences.Get(key, _defaults.TryGetValue(key, out var v) && v is bool b && b);
    private int GetInt(string key) => Preferences.Get(key, _defaults.TryGetValue(key, out var v) && v is int i ? i : 0);
    private long GetLong(string key) => (long)Preferences.Get(key, _defaults.TryGetValue(key, out var v) && v is long l ? (double)l : 0.0);
    private double GetDouble(string key) => Preferences.Get(key, _defaults.TryGetValue(key, out var v) && v is double d ? d : 0);
    private string PrefixForHost => Normalize(Host);
    /// <summary>
    /// Combines the user name with the host prefix, so "user1" and "https___a_b" give
    /// "user1_https___a_b_"; the key names appended after it are not normalized.
    /// </summary>
    private string PrefixForUser => Normalize(LastLoggedUserName + "_" + PrefixForHost + "_");

    private static string Normalize(string str)
    {
        // Each character outside ASCII letters and digits becomes one underscore and the result is
        // lowercased, so "A.b" and "a_B" both map to "a_b".
        var regex = new Regex("[^a-zA-Z0-9]");
        return regex.Replace(str, replacement: "_").ToLower();
    }

    private void RaiseSettingsChanged()
    {
        // Handlers run synchronously on the thread that called the setter.
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void RaiseLocationSettingsChanged()
    {
        LocationSettingsChanged?.Invoke(this, EventArgs.Empty);
    }
}
