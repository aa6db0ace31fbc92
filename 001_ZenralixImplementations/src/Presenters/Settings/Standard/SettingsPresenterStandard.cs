/*
 * Builds the rows of the app's settings screens from a set of injected settings stores, and writes
 * edited rows back into those stores. ConstructSettingsItems and ConstructHiddenSettingsItems turn
 * the current values into lists of localized SettingsGroup objects. UpdateSettings receives the
 * edited results and routes each one to its store by comparing its Header with the same localized
 * strings, so both sides must keep the same keys and fallbacks. Rows are editable only while no
 * user is logged in, and UpdateSettings saves nothing while one is. A changed host is applied
 * last, together with a database connection update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.DeviceManagers;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Presenters.Settings;
using Zenralix.Interfaces.Presenters.Settings.Beans;

namespace Zenralix.Implementations.Presenters.Settings.Standard;

/// <summary>
/// Every dependency is a primary-constructor parameter used directly by the members, with no
/// explicit fields holding them. Remote settings are read from remoteSettingsController on each
/// access, so AcceptedAccuracy, GpsForceOn and GlsForceOn always reflect the latest remote values.
/// ConstructSettingsItems reads them once per call.
/// </summary>
public class SettingsPresenterStandard(
    IDeviceManager deviceManager,
    IDbConfig dbConfig,
    IUserProfileController userProfileController,
    IL10NProvider l10NProvider,
    ISettings settings,
    IConnectionCheckingSettings connectionCheckingSettings,
    IPhotosCompressionSettings photosCompressionSettings,
    ISearchBehaviourSettings searchBehaviourSettings,
    IMapViewSettings mapViewSettings,
    ISyncCoSettings syncCoSettings,
    ILoggerSettings loggerSettings,
    INotificationsSettings notificationsSettings,
    ITranslationSettings translationSettings,
    IRemoteSettingsController remoteSettingsController,
    ILocationSettings locationSettings,
    Zenralix.Interfaces.Components.UserProfiles.Models.IUserProfileSettings userProfileSettings,
    ISsoSettings ssoSettings,
    ICertificatesSettings certificatesSettings)
    : ISettingsPresenter
{
    /// <summary>
    /// Static, so it is shared by all instances. It is used only for Debug messages from
    /// UpdateSettings and LogSettingUpdate.
    /// </summary>
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<SettingsPresenterStandard>();
    /// <summary>
    /// Fallback accuracy used when the remote GPS distance is too small. UpdateSettings also uses
    /// it as the floor of the notifications update interval and as the ceiling of the
    /// start-synchronization value.
    /// </summary>
    private const int DefaultAcceptedAccuracy = 15;
    /// <summary>
    /// Remote GPS distances at or below this value are replaced by DefaultAcceptedAccuracy.
    /// </summary>
    private const int MinAccuracy = 5;

    /// <summary>
    /// Gates editing. The Construct methods make rows editable only when this returns false, and
    /// UpdateSettings ignores every result when it returns true.
    /// </summary>
    public bool IsUserLogged()
    {
        return userProfileController.IsUserLogged();
    }

    /// <summary>
    /// Reads GpsDistance from the remote settings on each get. Nothing is cached, so a later remote
    /// update changes the next result.
    /// </summary>
    public int AcceptedAccuracy
    {
        get
        {
            int accuracy = remoteSettingsController.GetRemoteSettings().GpsDistance;
            // The bound is inclusive. For example, 0, 3 and 5 all yield 15, while 6 yields 6 and
            // 40 yields 40.
            if (accuracy <= MinAccuracy)
            {
                accuracy = DefaultAcceptedAccuracy;
            }
            return accuracy;
        }
    }

    /// <summary>
    /// The server's address as the network layer calls it (NetManager): host, port and additional
    /// path, joined with only the port's colon. Server-relative file paths are appended to it.
    /// </summary>
    public string Host => settings.Host + ":" + settings.Port + settings.AdditionalPath;

    /// <summary>
    /// Returns the stored port text as it is, without the colon that Host puts before it.
    /// </summary>
    public string Port => settings.Port;

    /// <summary>
    /// Taken straight from the remote settings on each read. No local setting overrides it.
    /// </summary>
    public bool GpsForceOn => remoteSettingsController.GetRemoteSettings().GpsForceOn;

    /// <summary>
    /// Like GpsForceOn, this is read from the remote settings each time and has no local override.
    /// </summary>
    public bool GlsForceOn => remoteSettingsController.GetRemoteSettings().GlsForceOn;

    /// <summary>
    /// Builds the visible settings screen as six groups in display order: network, user settings,
    /// photo compression, search behaviour, application info and about. Headers come from
    /// l10NProvider with English fallbacks. UpdateSettings later identifies rows by these exact
    /// header strings, so changing a key or a fallback here requires the same change there. A new
    /// list and new items are created on each call.
    /// </summary>
    public IList<SettingsGroup> ConstructSettingsItems(string? bundleVersion = null)
    {
        List<SettingsGroup> items = [];

        // The host row below shows only the authority part of settings.Host. The scheme prefixes
        // are stripped only to test whether anything remains. When something does, the full stored
        // string is parsed as a Uri and its Authority is shown, which includes the port only when
        // it is not the scheme's default. A null, empty or scheme-only host shows as an empty
        // string.
        SettingsGroup networkItem = new()
        {
            Header = l10NProvider.GetStringFor("network", "Network"),
            SectionItems = []
        };

        // True when no user is logged in. Every editable row below takes it as CanEdit, so values
        // can be changed only while logged out.
        bool userLogged = !IsUserLogged();

        // Host!
        networkItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("host_prefix", "Host:"),
            Value = string.IsNullOrEmpty(settings.Host?.Replace("https://", string.Empty).Replace("http://", string.Empty)) ? string.Empty : new Uri(settings.Host).Authority,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Plain,
        });

        // Shown and edited as plain text. UpdateSettings stores the edited text as it is, and Host
        // appends it directly after the port.
        networkItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("additional_path_prefix", "Additional path:"),
            Value = settings.AdditionalPath,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Plain,
        });

        // The port is kept as text but offered with an integer keyboard. UpdateSettings stores the
        // edited text without parsing it.
        networkItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("port_prefix", "Port:"),
            Value = settings.Port,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        // Switch rows carry a bool in Value. On save, UpdateSettings reads the new state from
        // SwitchOn, not from Value.
        networkItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("secure_connection_prefix", "Secure connection:"),
            Value = settings.UseSecureConnection,
            CanEdit = userLogged,
            FieldType = FieldTypes.Switch,
            KeyboardType = KeyboardTypes.Integer,
        });

        // Added after its four rows are filled, which makes network the first group in the
        // returned list.
        items.Add(networkItem);

        SettingsGroup userSettingsItem = new()
        {
            Header = l10NProvider.GetStringFor("user_settings", "User settings"),
            SectionItems = []
        };

        // A switch bound to settings.SavePassword, editable under the same logged-out rule as the
        // rows above.
        userSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("save_password_prefix", "Save password:"),
            Value = settings.SavePassword,
            CanEdit = userLogged,
            FieldType = FieldTypes.Switch,
            KeyboardType = KeyboardTypes.Integer,
        });

        // The current value is the localized name of the stored acronym, and the options are the
        // localized names of five fixed acronyms. UpdateSettings converts the chosen display text
        // back with GetLocaleNameByLanguage, so every option must be text that method recognises.
        // HasDependencies is set on this row.
        userSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("interface_language_prefix", "Interface language:"),
            Value = l10NProvider.GetStringFor(translationSettings.LanguageAcronym, translationSettings.LanguageAcronym),
            CanEdit = userLogged,
            FieldType = FieldTypes.Spinner,
            KeyboardType = KeyboardTypes.Integer,
            HasDependencies = true,
            Options = new List<string>
            {
                l10NProvider.GetStringFor("en", "en"),
                l10NProvider.GetStringFor("ru", "ru"),
                l10NProvider.GetStringFor("mm", "mm"),
                l10NProvider.GetStringFor("th", "th"),
                l10NProvider.GetStringFor("ua", "ua")
            }
        });

        // HasDependencies is set because the ringtone row below is tied to this switch. Whether
        // that row appears is decided here from the stored value, not from an edit that has not
        // yet been saved.
        userSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("notifications_sound_prefix", "Notifications sound:"),
            Value = notificationsSettings.NotificationsSoundEnabled,
            CanEdit = userLogged,
            FieldType = FieldTypes.Switch,
            KeyboardType = KeyboardTypes.Integer,
            HasDependencies = true
        });

        if (notificationsSettings.NotificationsSoundEnabled)
        {
            // The ringtone options are raw identifiers and are not localized, so the stored
            // ringtone must be one of these texts to match an option. UpdateSettings skips an
            // empty value, so a cleared spinner keeps the old ringtone.
            userSettingsItem.SectionItems.Add(new SettingsGroupItem
            {
                Header = l10NProvider.GetStringFor("notifications_ringtone_prefix", "Notifications ringtone:"),
                Value = notificationsSettings.NotificationsRingtone,
                CanEdit = userLogged,
                FieldType = FieldTypes.Spinner,
                KeyboardType = KeyboardTypes.Integer,
                Options = new List<string>
                {
                    "appointed",
                    "direct",
                    "light",
                    "office",
                    "rush"
                }
            });
        }

        // The user settings group is the second group in the list.
        items.Add(userSettingsItem);

        // Both numeric values are shown as strings through ToString and parsed back with ToNumeric
        // in UpdateSettings.
        SettingsGroup photoCompressingItem = new()
        {
            Header = l10NProvider.GetStringFor("photo_compressing", "Photo compressing"),
            SectionItems = []
        };

        // On save the level is capped at 100, so anything above 99 becomes 100. There is no lower
        // bound.
        photoCompressingItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("resolution_quality_level_prefix", "Resolution quality level (%):"),
            Value = photosCompressionSettings.PhotoResolutionQualityLevel.ToString(),
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        // Saved exactly as parsed, with no clamping in either direction.
        photoCompressingItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("max_size_bigger_side_prefix", "Max size of bigger side (px):"),
            Value = photosCompressionSettings.MaxSizeBiggerSide.ToString(),
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        items.Add(photoCompressingItem);

        // Fetched once and shared by both search rows, so they read from the same snapshot of the
        // remote settings.
        var remoteSettings = remoteSettingsController.GetRemoteSettings();

        SettingsGroup searchBehaviourItem = new()
        {
            Header = l10NProvider.GetStringFor("search_behaviour", "Search behaviour"),
            SectionItems = []
        };

        // When the remote settings allow changing search settings, the local value is shown.
        // Otherwise the remote value is shown. The row stays editable either way, and a saved edit
        // always goes to searchBehaviourSettings, clamped to 3 through 10.
        searchBehaviourItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("number_chars_for_search_prefix", "Number of chars to perform search:"),
            Value = remoteSettings.AllowChangeSearchSettings ?
                            searchBehaviourSettings.NumberCharsPerformSearch.ToString() :
                            remoteSettings.NumberCharsPerformSearch.ToString(),
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        // Uses the same local-or-remote choice as the row above. A saved edit is clamped to 2
        // through 10 seconds.
        searchBehaviourItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("input_delay_for_search_prefix", "Input delay to perform search (sec):"),
            Value = remoteSettings.AllowChangeSearchSettings ?
                searchBehaviourSettings.InputDelayPerformSearch.ToString() :
                remoteSettings.InputDelayPerformSearch.ToString(),
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        // Search behaviour is the fourth group.
        items.Add(searchBehaviourItem);

        // Label rows are read-only whatever the login state, and UpdateSettings has no branch for
        // their headers.
        SettingsGroup appInfo = new()
        {
            Header = l10NProvider.GetStringFor("app_info", "Application Info"),
            SectionItems = []
        };

        // Shows deviceManager.Version. The bundleVersion argument plays no part in this value.
        appInfo.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("version_prefix", "Version:"),
            Value = deviceManager.Version,
            FieldType = FieldTypes.Label,
            CanEdit = false,
        });

        items.Add(appInfo);

        SettingsGroup aboutItem = new()
        {
            Header = l10NProvider.GetStringFor("about", "About"),
            SectionItems = []
        };

        // The platform is compared with the exact text android, which is case-sensitive. Any other
        // platform value gets the IDFA header. The device identifier is shown in both cases.
        aboutItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = deviceManager.Platform.Equals("android") ? l10NProvider.GetStringFor("imei_prefix", "IMEI") : l10NProvider.GetStringFor("idfa_prefix", "IDFA"),
            Value = deviceManager.DeviceIdentifier,
            FieldType = FieldTypes.Label,
            CanEdit = false,
        });

        items.Add(aboutItem);

        // A fresh list is returned on each call, so a caller can modify it without affecting later
        // calls.
        return items;
    }

    /// <summary>
    /// Builds the hidden settings screen with seven groups: connection checking, extra user
    /// settings, map view, CO metadata, logging, location and SSO. The groups are collected into
    /// the list only at the end, in the order written there. Rows follow the same logged-out
    /// editing rule as ConstructSettingsItems.
    /// </summary>
    public IList<SettingsGroup> ConstructHiddenSettingsItems()
    {
        // True when no user is logged in, as in ConstructSettingsItems.
        bool userLogged = !IsUserLogged();

        // The group and its first row share the connection_checking header. UpdateSettings matches
        // that text to save the switch.
        SettingsGroup connectionsItem = new()
        {
            Header = l10NProvider.GetStringFor("connection_checking", "Connection checking"),
            SectionItems = []
        };

        connectionsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("connection_checking", "Connection checking"),
            Value = connectionCheckingSettings.ConnectionChecking,
            CanEdit = userLogged,
            FieldType = FieldTypes.Switch,
            KeyboardType = KeyboardTypes.Integer,
        });

        // These connection rows pass the stored values without converting them to strings.
        // UpdateSettings parses each edited value with ToNumeric and stores it without range
        // checks.
        connectionsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("bad_connection_data_loss_prefix", "Bad connection data loss:"),
            Value = connectionCheckingSettings.BadConnectionDataLoss,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        connectionsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("offline_data_loss_prefix", "Offline data loss:"),
            Value = connectionCheckingSettings.OfflineConnectionDataLoss,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        connectionsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("ping_size_prefix", "Ping size (bytes):"),
            Value = connectionCheckingSettings.PingSize,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        connectionsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("ttl_prefix", "TTL:"),
            Value = connectionCheckingSettings.Ttl,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        connectionsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("number_sending_requests_prefix", "Number of sending requests:"),
            Value = connectionCheckingSettings.RequestsCount,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        connectionsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("response_timeout_prefix", "Response timeout (sec):"),
            Value = connectionCheckingSettings.ResponseTimeout,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        // Shown in the connection group but stored in certificatesSettings, not in
        // connectionCheckingSettings.
        connectionsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("certificate_pinning_prefix", "Certificate pinning:"),
            Value = certificatesSettings.CertificatePinning,
            CanEdit = userLogged,
            FieldType = FieldTypes.Switch,
        });

        // Has the same header text as the visible user settings group but holds different rows.
        // UpdateSettings dispatches by row header, never by group, so the shared group name does
        // not matter.
        SettingsGroup userSettingsItem = new()
        {
            Header = l10NProvider.GetStringFor("user_settings", "User settings"),
            SectionItems = []
        };

        // Saved with a floor of 1 hour: 0 or a negative number becomes 1, and larger values are
        // kept.
        userSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("notifications_storage_period_prefix", "Notifications storage period (hours):"),
            Value = notificationsSettings.StoragePeriod,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        // Saved with DefaultAcceptedAccuracy as the floor. Entering 5 stores 15, and entering 30
        // stores 30.
        userSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("notifications_update_interval_prefix", "Notifications update interval (min):"),
            Value = notificationsSettings.UpdateInterval,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        // Saved clamped to 2 through 60 seconds. For example, 1 becomes 2, 10 stays 10 and 90
        // becomes 60.
        userSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("toast_duration_prefix", "Toast duration (sec):"),
            Value = notificationsSettings.ToastDuration,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        // The header is the localized text with a colon appended here. UpdateSettings builds the
        // same concatenation to find this row.
        userSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("debug_mode", "Debug Mode") + ":",
            Value = settings.DebugMode,
            CanEdit = userLogged,
            FieldType = FieldTypes.Switch,
            KeyboardType = KeyboardTypes.Integer
        });

        // The header depends on the platform. UpdateSettings accepts both the IMEI and the IDFA
        // header and writes the same DefaultDeviceIdentifierSetting, so this row is saved on
        // either platform.
        userSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = deviceManager.Platform.Equals("android") ? l10NProvider.GetStringFor("default_imei", "Default IMEI") :
                  l10NProvider.GetStringFor("default_idfa", "Default IDFA"),
            Value = userProfileSettings.DefaultDeviceIdentifierSetting,
            CanEdit = userLogged,
            FieldType = FieldTypes.Switch,
            KeyboardType = KeyboardTypes.Integer,
            HasDependencies = true,
        });

        // The value row exists only when the stored flag is already on at the moment this method
        // runs.
        if (userProfileSettings.DefaultDeviceIdentifierSetting)
        {
            // Saved as it is. This branch has no emptiness check, unlike the SSO text rows, so an
            // empty entry is stored.
            userSettingsItem.SectionItems.Add(new SettingsGroupItem()
            {
                Header = deviceManager.Platform.Equals("android") ? l10NProvider.GetStringFor("default_imei_value",
                        "Default IMEI Value") :
                    l10NProvider.GetStringFor("default_idfa_value", "Default IDFA Value"),
                Value = userProfileSettings.DefaultDeviceIdentifier,
                CanEdit = userLogged,
                FieldType = FieldTypes.Text,
                KeyboardType = KeyboardTypes.Plain
            });
        }

        // Two switches for map tiles and background map updating, each written back to
        // mapViewSettings through SwitchOn.
        SettingsGroup mapViewItem = new()
        {
            Header = l10NProvider.GetStringFor("map_view_settings", "Map view settings"),
            SectionItems = []
        };

        mapViewItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("tiles_caching_prefix", "Map tiles caching:"),
            Value = mapViewSettings.MapTilesCaching,
            CanEdit = userLogged,
            FieldType = FieldTypes.Switch,
            KeyboardType = KeyboardTypes.Integer
        });

        mapViewItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("bg_map_updating_prefix", "BG Map updating:"),
            Value = mapViewSettings.BgMapUpdating,
            CanEdit = userLogged,
            FieldType = FieldTypes.Switch,
            KeyboardType = KeyboardTypes.Integer
        });

        // Three switches and one numeric field, all stored in syncCoSettings.
        SettingsGroup coMetadataItem = new()
        {
            Header = l10NProvider.GetStringFor("co_metadata_settings", "CO metadata settings"),
            SectionItems = []
        };

        coMetadataItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("save_co_metadata_archive_prefix", "Save CO metadata archive:"),
            Value = syncCoSettings.SaveCompressedMetaArchive,
            CanEdit = userLogged,
            FieldType = FieldTypes.Switch,
            KeyboardType = KeyboardTypes.Integer
        });

        coMetadataItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("co_metadata_archive_sync_prefix", "CO metadata archive sync:"),
            Value = syncCoSettings.SyncCoMetaArchive,
            CanEdit = userLogged,
            FieldType = FieldTypes.Switch,
            KeyboardType = KeyboardTypes.Integer
        });

        coMetadataItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("co_metadata_cache_prefix", "CO metadata cache:"),
            Value = syncCoSettings.CoMetaCache,
            CanEdit = userLogged,
            FieldType = FieldTypes.Switch,
            KeyboardType = KeyboardTypes.Integer
        });

        // Interpolated to a string for display. On save it is clamped to 1 through 15 minutes,
        // with DefaultAcceptedAccuracy as the ceiling: 0 becomes 1, and 20 becomes 15.
        coMetadataItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("start_synchronization_prefix", "Start synchronization (min):"),
            Value = $"{syncCoSettings.StartSynchronization}",
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer
        });

        // Holds the minimum log level spinner and the log retention days.
        SettingsGroup lggerSettingsItem = new()
        {
            Header = l10NProvider.GetStringFor("logger_settings", "Logger settings"),
            SectionItems = []
        };

        // None is shown with a localized label, and the other levels with their enum description.
        // On save, the localized None text maps back to AppLogLevel.None and any other text goes
        // through GetValueFromDescription. The options therefore have to match those descriptions
        // exactly. An empty value leaves the level unchanged.
        lggerSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("min_log_level_prefix", "Min log level:"),
            Value = loggerSettings.MinLogLevel != AppLogLevel.None ? loggerSettings.MinLogLevel.GetDescription() ?? string.Empty : l10NProvider.GetStringFor("min_log_level_none", "None"),
            CanEdit = userLogged,
            FieldType = FieldTypes.Spinner,
            Options =
            [
                l10NProvider.GetStringFor("min_log_level_none", "None"),
                AppLogLevel.Debug.GetDescription(),
                AppLogLevel.Info.GetDescription(),
                AppLogLevel.Error.GetDescription(),
            ],
            KeyboardType = KeyboardTypes.Integer,
        });

        // An empty value is skipped on save. Otherwise the parsed number is stored without
        // clamping.
        lggerSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("keep_log_days_prefix", "Keep log days:"),
            Value = loggerSettings.KeepLogDays,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        // The three location rows are saved only when their value is non-empty.
        SettingsGroup locationSettingsItem = new()
        {
            Header = l10NProvider.GetStringFor("location_settings", "Location settings"),
            SectionItems = []
        };

        // Displayed through GetDescription and saved through GetValueFromDescription, so the
        // stored enum and the options round-trip by description text.
        locationSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("activity_type_prefix", "Activity Type:"),
            Value = locationSettings.ActivityType.GetDescription() ?? string.Empty,
            CanEdit = userLogged,
            FieldType = FieldTypes.Spinner,
            Options =
            [
                ActivityType.AutomotiveNavigation.GetDescription(),
                ActivityType.Fitness.GetDescription(),
                ActivityType.OtherNavigation.GetDescription(),
                ActivityType.AirborneNavigation.GetDescription(),
                ActivityType.AllNavigation.GetDescription(),
            ],
            KeyboardType = KeyboardTypes.Integer,
        });

        // The options are listed in this fixed order, which is not necessarily the enum's
        // declaration order. The selected text is mapped back to AccuracyType by its description.
        locationSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("desired_accuracy_prefix", "Desired Accuracy:"),
            Value = locationSettings.DesiredAccuracy.GetDescription() ?? string.Empty,
            CanEdit = userLogged,
            FieldType = FieldTypes.Spinner,
            Options =
            [
                AccuracyType.AccuracyBest.GetDescription(),
                AccuracyType.AccuracyHundredMeters.GetDescription(),
                AccuracyType.AccuracyOneKilometer.GetDescription(),
                AccuracyType.AccuracyNearestTenMeters.GetDescription(),
                AccuracyType.Current.GetDescription(),
                AccuracyType.AccuracyThreeKilometers.GetDescription(),
                AccuracyType.AccuracyBestForNavigation.GetDescription(),
            ],
            KeyboardType = KeyboardTypes.Integer,
        });

        locationSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("distance_filter_prefix", "Distance Filter:"),
            Value = locationSettings.DistanceFilter,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            KeyboardType = KeyboardTypes.Integer,
        });

        // Every SSO row sets Options to an empty list, including the switch rows.
        SettingsGroup ssoSettingsItem = new()
        {
            Header = l10NProvider.GetStringFor("sso_settings", "SSO settings"),
            SectionItems = []
        };

        // Saved from SwitchOn, like the other switches.
        ssoSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("sso_custom_enable_prefix", "SSO custom enable:"),
            Value = ssoSettings.SsoCustomEnabled,
            CanEdit = userLogged,
            HasDependencies = true,
            FieldType = FieldTypes.Switch,
            Options = [],
            KeyboardType = KeyboardTypes.Integer
        });

        // The SSO name, icon and auth URL are saved only when the value is non-empty, so none of
        // them can be cleared to empty from this screen.
        ssoSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("sso_custom_name_prefix", "SSO custom name:"),
            Value = ssoSettings.SsoCustomName,
            CanEdit = userLogged,
            HasDependencies = true,
            FieldType = FieldTypes.Text,
            Options = [],
            KeyboardType = KeyboardTypes.Plain,
        });

        ssoSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("sso_custom_icon_prefix", "SSO custom icon:"),
            Value = ssoSettings.SsoCustomIcon,
            CanEdit = userLogged,
            HasDependencies = true,
            FieldType = FieldTypes.Text,
            Options = [],
            KeyboardType = KeyboardTypes.Plain,
        });

        ssoSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("sso_custom_auth_url_prefix", "SSO custom auth URL:"),
            Value = ssoSettings.SsoCustomAuthUrl,
            CanEdit = userLogged,
            FieldType = FieldTypes.Text,
            Options = [],
            KeyboardType = KeyboardTypes.Plain
        });

        // A switch saved from SwitchOn. Unlike the text rows in this group, it has no emptiness
        // condition.
        ssoSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("hide_username_password_prefix", "Hide Username and Password:"),
            Value = ssoSettings.HideUserNamePassword,
            CanEdit = userLogged,
            HasDependencies = true,
            FieldType = FieldTypes.Switch,
            Options = [],
            KeyboardType = KeyboardTypes.Integer
        });

        ssoSettingsItem.SectionItems.Add(new SettingsGroupItem
        {
            Header = l10NProvider.GetStringFor("forgot_password_prefix", "Forgot password:"),
            Value = ssoSettings.ForgotPassword,
            CanEdit = userLogged,
            HasDependencies = true,
            FieldType = FieldTypes.Switch,
            Options = [],
            KeyboardType = KeyboardTypes.Integer
        });

        // This order sets the order of the groups on the hidden screen, not the order in which
        // they were built above.
        List<SettingsGroup> items =
        [
            connectionsItem,
            userSettingsItem,
            mapViewItem,
            coMetadataItem,
            lggerSettingsItem,
            locationSettingsItem,
            ssoSettingsItem
        ];

        return items;
    }

    /// <summary>
    /// Applies edited rows from either screen. Each result is compared by header against the
    /// localized strings used to build the rows, the first matching branch wins, and rows with
    /// unknown headers are ignored. Numeric text is parsed with ToNumeric and clamped where shown.
    /// The host is only collected during the loop and is applied after it.
    /// </summary>
    public void UpdateSettings(IList<SettingsItemResult> results)
    {
        // Logs every header and value before the login check, so submitted results appear in the
        // log even when they are then discarded.
        Logger.Debug($"UpdateSettings started: {string.Join("| ", results.Select(r => r.Header + ": " + r.Value))}");
        // Nothing is saved while a user is logged in, which matches the read-only rows the
        // Construct methods build in that state.
        if (IsUserLogged())
        {
            Logger.Debug("UpdateSettings was called, but user is logged in.");
            return;
        }

        // Stays empty unless a host row is present. An empty host later means no host change and
        // no database update.
        string newHost = string.Empty;

        foreach (var resultItem in results)
        {
            // The host is only remembered here. If several host rows arrive, the last one wins,
            // and it is written after all the other rows.
            if (resultItem.Header == l10NProvider.GetStringFor("host_prefix", "Host:"))
            {
                newHost = resultItem.Value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("additional_path_prefix", "Additional path:"))
            {
                // Each branch logs through LogSettingUpdate before assigning, so the log shows the
                // previous value next to the new one.
                LogSettingUpdate(resultItem.Header, settings.AdditionalPath, resultItem.Value);
                settings.AdditionalPath = resultItem.Value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("port_prefix", "Port:"))
            {
                LogSettingUpdate(resultItem.Header, settings.Port, resultItem.Value);
                settings.Port = resultItem.Value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("secure_connection_prefix", "Secure connection:"))
            {
                // Switch rows are saved from SwitchOn, not from Value.
                LogSettingUpdate(resultItem.Header, settings.UseSecureConnection, resultItem.SwitchOn);
                settings.UseSecureConnection = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("save_password_prefix", "Save password:"))
            {
                LogSettingUpdate(resultItem.Header, settings.SavePassword, resultItem.SwitchOn);
                settings.SavePassword = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("interface_language_prefix", "Interface language:"))
            {
                // Converts the chosen display name back to a locale name, then logs and stores
                // that name, not the display text.
                string localeNameByLanguage = l10NProvider.GetLocaleNameByLanguage(resultItem.Value);
                LogSettingUpdate(resultItem.Header, translationSettings.LanguageAcronym, localeNameByLanguage);
                translationSettings.LanguageAcronym = localeNameByLanguage;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("notifications_sound_prefix", "Notifications sound:"))
            {
                LogSettingUpdate(resultItem.Header, notificationsSettings.NotificationsSoundEnabled, resultItem.SwitchOn);
                notificationsSettings.NotificationsSoundEnabled = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("notifications_ringtone_prefix", "Notifications ringtone:") &&
                     !string.IsNullOrEmpty(resultItem.Value))
            {
                // Reached only for a non-empty value. An empty ringtone falls through the
                // remaining comparisons and is ignored.
                LogSettingUpdate(resultItem.Header, notificationsSettings.NotificationsRingtone, resultItem.Value);
                notificationsSettings.NotificationsRingtone = resultItem.Value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("resolution_quality_level_prefix", "Resolution quality level (%):"))
            {
                int level = resultItem.Value.ToNumeric();
                // For example, 150 becomes 100, 99 stays 99, and 0 or a negative number is kept as
                // it is.
                int photoResolutionQualityLevel = level > 99 ? 100 : level;
                LogSettingUpdate(resultItem.Header, photosCompressionSettings.PhotoResolutionQualityLevel, photoResolutionQualityLevel);
                photosCompressionSettings.PhotoResolutionQualityLevel = photoResolutionQualityLevel;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("max_size_bigger_side_prefix", "Max size of bigger side (px):"))
            {
                int newMaxSizeBiggerSide = resultItem.Value.ToNumeric();
                LogSettingUpdate(resultItem.Header, photosCompressionSettings.MaxSizeBiggerSide, newMaxSizeBiggerSide);
                // Stored as parsed, with no upper or lower bound.
                photosCompressionSettings.MaxSizeBiggerSide = newMaxSizeBiggerSide;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("number_chars_for_search_prefix", "Number of chars to perform search:"))
            {
                //min 3 is hard default for this param
                int performSearch = Math.Max(Math.Min(resultItem.Value.ToNumeric(), 10), 3);
                // The clamp above also caps the value at 10. For example, 1 becomes 3, 25 becomes
                // 10, and 7 stays 7.
                LogSettingUpdate(resultItem.Header, searchBehaviourSettings.NumberCharsPerformSearch, performSearch);
                searchBehaviourSettings.NumberCharsPerformSearch = performSearch;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("input_delay_for_search_prefix", "Input delay to perform search (sec):"))
            {
                //min 2 is hard default for this param
                int delayPerformSearch = Math.Max(Math.Min(resultItem.Value.ToNumeric(), 10), 2);
                // For example, 0 becomes 2, 15 becomes 10, and 5 stays 5.
                LogSettingUpdate(resultItem.Header, searchBehaviourSettings.InputDelayPerformSearch, delayPerformSearch);
                searchBehaviourSettings.InputDelayPerformSearch = delayPerformSearch;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("connection_checking", "Connection checking"))
            {
                LogSettingUpdate(resultItem.Header, connectionCheckingSettings.ConnectionChecking, resultItem.SwitchOn);
                // Uses the header shared with the connection group. Only the row carrying it
                // reaches this branch, because UpdateSettings never sees group headers.
                connectionCheckingSettings.ConnectionChecking = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("bad_connection_data_loss_prefix", "Bad connection data loss:"))
            {
                int value = resultItem.Value.ToNumeric();
                LogSettingUpdate(resultItem.Header, connectionCheckingSettings.BadConnectionDataLoss, value);
                // The connection-checking numbers here and in the next branches are stored exactly
                // as parsed, with no range checks.
                connectionCheckingSettings.BadConnectionDataLoss = value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("offline_data_loss_prefix", "Offline data loss:"))
            {
                int value = resultItem.Value.ToNumeric();
                LogSettingUpdate(resultItem.Header, connectionCheckingSettings.OfflineConnectionDataLoss, value);
                connectionCheckingSettings.OfflineConnectionDataLoss = value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("ping_size_prefix", "Ping size (bytes):"))
            {
                int value = resultItem.Value.ToNumeric();
                LogSettingUpdate(resultItem.Header, connectionCheckingSettings.PingSize, value);
                connectionCheckingSettings.PingSize = value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("ttl_prefix", "TTL:"))
            {
                int value = resultItem.Value.ToNumeric();
                LogSettingUpdate(resultItem.Header, connectionCheckingSettings.Ttl, value);
                connectionCheckingSettings.Ttl = value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("number_sending_requests_prefix", "Number of sending requests:"))
            {
                int value = resultItem.Value.ToNumeric();
                LogSettingUpdate(resultItem.Header, connectionCheckingSettings.RequestsCount, value);
                connectionCheckingSettings.RequestsCount = value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("response_timeout_prefix", "Response timeout (sec):"))
            {
                int value = resultItem.Value.ToNumeric();
                LogSettingUpdate(resultItem.Header, connectionCheckingSettings.ResponseTimeout, value);
                connectionCheckingSettings.ResponseTimeout = value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("certificate_pinning_prefix", "Certificate pinning:"))
            {
                LogSettingUpdate(resultItem.Header, certificatesSettings.CertificatePinning, resultItem.SwitchOn);
                certificatesSettings.CertificatePinning = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("notifications_storage_period_prefix", "Notifications storage period (hours):"))
            {
                // The floor of 1 guarantees a stored period of at least one hour, even for 0 or
                // negative input.
                int value = Math.Max(resultItem.Value.ToNumeric(), 1);
                LogSettingUpdate(resultItem.Header, notificationsSettings.StoragePeriod, value);
                notificationsSettings.StoragePeriod = value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("notifications_update_interval_prefix", "Notifications update interval (min):"))
            {
                // Math.Max keeps the larger value, so the interval never drops below 15 minutes.
                int value = Math.Max(DefaultAcceptedAccuracy, resultItem.Value.ToNumeric());
                LogSettingUpdate(resultItem.Header, notificationsSettings.UpdateInterval, value);
                notificationsSettings.UpdateInterval = value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("toast_duration_prefix", "Toast duration (sec):"))
            {
                int value = resultItem.Value.ToNumeric();
                // Clamped to 2 through 60. For example, 0 becomes 2, 45 stays 45, and 120 becomes
                // 60.
                int toast = Math.Min(Math.Max(2, value), 60);
                LogSettingUpdate(resultItem.Header, notificationsSettings.ToastDuration, toast);
                notificationsSettings.ToastDuration = toast;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("debug_mode", "Debug Mode") + ":")
            {
                // The header comparison adds the same colon that ConstructHiddenSettingsItems
                // appended.
                LogSettingUpdate(resultItem.Header, settings.DebugMode, resultItem.SwitchOn);
                settings.DebugMode = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("default_idfa", "Default IDFA"))
            {
                LogSettingUpdate(resultItem.Header, userProfileSettings.DefaultDeviceIdentifierSetting, resultItem.SwitchOn);
                // The IDFA and IMEI header pairs both write the same two userProfileSettings
                // properties, so one platform's rows cover the whole setting.
                userProfileSettings.DefaultDeviceIdentifierSetting = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("default_idfa_value", "Default IDFA Value"))
            {
                LogSettingUpdate(resultItem.Header, userProfileSettings.DefaultDeviceIdentifier, resultItem.Value);
                userProfileSettings.DefaultDeviceIdentifier = resultItem.Value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("default_imei", "Default IMEI"))
            {
                LogSettingUpdate(resultItem.Header, userProfileSettings.DefaultDeviceIdentifierSetting, resultItem.SwitchOn);
                userProfileSettings.DefaultDeviceIdentifierSetting = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("default_imei_value", "Default IMEI Value"))
            {
                LogSettingUpdate(resultItem.Header, userProfileSettings.DefaultDeviceIdentifier, resultItem.Value);
                // Stored verbatim with no emptiness check, as in the IDFA value branch.
                userProfileSettings.DefaultDeviceIdentifier = resultItem.Value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("tiles_caching_prefix", "Map tiles caching:"))
            {
                LogSettingUpdate(resultItem.Header, mapViewSettings.MapTilesCaching, resultItem.SwitchOn);
                // The map and CO metadata switches below are all saved from SwitchOn.
                mapViewSettings.MapTilesCaching = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("bg_map_updating_prefix", "BG Map updating:"))
            {
                LogSettingUpdate(resultItem.Header, mapViewSettings.BgMapUpdating, resultItem.SwitchOn);
                mapViewSettings.BgMapUpdating = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("save_co_metadata_archive_prefix", "Save CO metadata archive:"))
            {
                LogSettingUpdate(resultItem.Header, syncCoSettings.SaveCompressedMetaArchive, resultItem.SwitchOn);
                syncCoSettings.SaveCompressedMetaArchive = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("co_metadata_archive_sync_prefix", "CO metadata archive sync:"))
            {
                LogSettingUpdate(resultItem.Header, syncCoSettings.SyncCoMetaArchive, resultItem.SwitchOn);
                syncCoSettings.SyncCoMetaArchive = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("co_metadata_cache_prefix", "CO metadata cache:"))
            {
                LogSettingUpdate(resultItem.Header, syncCoSettings.CoMetaCache, resultItem.SwitchOn);
                syncCoSettings.CoMetaCache = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("start_synchronization_prefix", "Start synchronization (min):"))
            {
                int value = resultItem.Value.ToNumeric();
                // Clamped to 1 through 15 minutes. For example, 0 becomes 1, 10 stays 10, and 40
                // becomes 15.
                int startSynchronization = Math.Min(DefaultAcceptedAccuracy, Math.Max(1, value));
                LogSettingUpdate(resultItem.Header, syncCoSettings.StartSynchronization, startSynchronization);
                syncCoSettings.StartSynchronization = startSynchronization;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("min_log_level_prefix", "Min log level:") && !string.IsNullOrEmpty(resultItem.Value))
            {
                // The None label is compared in its localized form. Any other non-empty text is
                // mapped back to a level by its enum description.
                AppLogLevel logLevel = resultItem.Value == l10NProvider.GetStringFor("min_log_level_none", "None") ? AppLogLevel.None : resultItem.Value.GetValueFromDescription<AppLogLevel>();
                LogSettingUpdate(resultItem.Header, loggerSettings.MinLogLevel, logLevel);
                loggerSettings.MinLogLevel = logLevel;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("keep_log_days_prefix", "Keep log days:") && !string.IsNullOrEmpty(resultItem.Value))
            {
                // Parsed without clamping. The emptiness check in the condition keeps a cleared
                // field from changing the stored value.
                int keepLogDays = resultItem.Value.ToNumeric();
                LogSettingUpdate(resultItem.Header, loggerSettings.KeepLogDays, keepLogDays);
                loggerSettings.KeepLogDays = keepLogDays;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("activity_type_prefix", "Activity Type:") && !string.IsNullOrEmpty(resultItem.Value))
            {
                // Maps the selected description back to an ActivityType value.
                ActivityType activityType = resultItem.Value.GetValueFromDescription<ActivityType>();
                LogSettingUpdate(resultItem.Header, locationSettings.ActivityType, activityType);
                locationSettings.ActivityType = activityType;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("desired_accuracy_prefix", "Desired Accuracy:") && !string.IsNullOrEmpty(resultItem.Value))
            {
                // Maps the selected description back to an AccuracyType value, as for the activity
                // type.
                AccuracyType accuracyType = resultItem.Value.GetValueFromDescription<AccuracyType>();
                LogSettingUpdate(resultItem.Header, locationSettings.DesiredAccuracy, accuracyType);
                locationSettings.DesiredAccuracy = accuracyType;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("distance_filter_prefix", "Distance Filter:") && !string.IsNullOrEmpty(resultItem.Value))
            {
                // Parsed as a double, matching the type of DistanceFilter, so LogSettingUpdate
                // compares two doubles.
                double distanceFilter = resultItem.Value.ToDouble();
                LogSettingUpdate(resultItem.Header, locationSettings.DistanceFilter, distanceFilter);
                locationSettings.DistanceFilter = distanceFilter;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("sso_custom_enable_prefix", "SSO custom enable:"))
            {
                LogSettingUpdate(resultItem.Header, ssoSettings.SsoCustomEnabled, resultItem.SwitchOn);
                // The SSO switches are saved from SwitchOn without any emptiness condition.
                ssoSettings.SsoCustomEnabled = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("sso_custom_name_prefix", "SSO custom name:") && !string.IsNullOrEmpty(resultItem.Value))
            {
                LogSettingUpdate(resultItem.Header, ssoSettings.SsoCustomName, resultItem.Value);
                // The name, icon and auth URL branches each require a non-empty value. A cleared
                // field matches no branch and is ignored.
                ssoSettings.SsoCustomName = resultItem.Value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("sso_custom_icon_prefix", "SSO custom icon:") && !string.IsNullOrEmpty(resultItem.Value))
            {
                LogSettingUpdate(resultItem.Header, ssoSettings.SsoCustomIcon, resultItem.Value);
                ssoSettings.SsoCustomIcon = resultItem.Value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("sso_custom_auth_url_prefix", "SSO custom auth URL:") && !string.IsNullOrEmpty(resultItem.Value))
            {
                LogSettingUpdate(resultItem.Header, ssoSettings.SsoCustomAuthUrl, resultItem.Value);
                ssoSettings.SsoCustomAuthUrl = resultItem.Value;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("hide_username_password_prefix", "Hide Username and Password:"))
            {
                LogSettingUpdate(resultItem.Header, ssoSettings.HideUserNamePassword, resultItem.SwitchOn);
                ssoSettings.HideUserNamePassword = resultItem.SwitchOn;
            }
            else if (resultItem.Header == l10NProvider.GetStringFor("forgot_password_prefix", "Forgot password:"))
            {
                LogSettingUpdate(resultItem.Header, ssoSettings.ForgotPassword, resultItem.SwitchOn);
                ssoSettings.ForgotPassword = resultItem.SwitchOn;
            }
        }


        // Runs after the loop, so the host change and the database reconnection happen once, after
        // every other setting has been stored.
        UpdateHostAndDbConnectionIfNeed(newHost);
    }

    /// <summary>
    /// Logs only when the old and new values differ under EqualityComparer&lt;T&gt;.Default, which
    /// for reference types uses their Equals. T is inferred from both arguments, so each call
    /// passes the new value in the stored property's own type, for example the clamped int rather
    /// than the raw text.
    /// </summary>
    private void LogSettingUpdate<T>(string header, T oldValue, T newValue)
    {
        if (!EqualityComparer<T>.Default.Equals(oldValue, newValue))
        {
            Logger.Debug($"Update {header} old value = {oldValue}, new value = {newValue}");
        }
    }

    /// <summary>
    /// Returns without changes for a null or empty host. Otherwise it stores the host and then
    /// passes settings.Host, read back after the write, to dbConfig.UpdateDbConnection, so the
    /// assignment must stay before that call. There is no comparison with the old host, so
    /// submitting the same host again still updates the connection.
    /// </summary>
    private void UpdateHostAndDbConnectionIfNeed(string newHost)
    {
        if (string.IsNullOrEmpty(newHost))
        {
            return;
        }

        settings.Host = newHost;
        dbConfig.UpdateDbConnection(settings.Host);
    }
}
