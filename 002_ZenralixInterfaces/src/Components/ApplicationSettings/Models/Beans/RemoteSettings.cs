/*
 * Abstract data contract that implements IRemoteSettingsReadOnly by exposing read-only properties
 * over protected fields that subclasses may also set. Each field is bound to a fixed key and
 * filled by deserialization, and nested objects such as overtime, GPS fix, logos, caching info,
 * variable types and watermark map to their own bean classes. Properties normalize missing data.
 * Most nullable numbers read as 0, a few use fixed defaults or lower bounds, and the date-time
 * format is converted from an ECMAScript-style pattern on every read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;

[DataContract]
public abstract class RemoteSettings : IRemoteSettingsReadOnly
{
    /// <summary>
    /// These names are the serialized keys and must match the payload exactly. They mix snake_case
    /// with camelCase (normalGpsUpdateTime, gpsDistance, expirationDuration), and the two
    /// auto-update keys end in _ios.
    /// </summary>
    private const string KeyTrackingInterval = "tracking_interval";
    private const string KeyOvertime = "overtime";
    private const string KeyGpsFreshFix = "gps_fresh_fix";
    private const string KeyLogoCustomer = "logo_customer";
    private const string KeyLogoPartner = "logo_partner";
    private const string KeySendReportCoordinates = "send_report_coordinates";
    private const string KeySafetyMode = "safety_mode";
    private const string KeySafetyPeriod = "safety_period";
    private const string KeyShiftTime = "shift_time";
    private const string KeySyncMandatoryTemplatesPeriod = "sync_mandatory_templates_period";
    private const string KeyGpsForceOn = "gps_force_on";
    private const string KeyAgpsForceOn = "agps_force_on";
    private const string KeyForbidFakeGps = "forbid_fake_gps";
    private const string KeyTrackingAllPackage = "tracking_all_package";
    private const string KeyNormalGpsUpdateTime = "normalGpsUpdateTime";

    private const string KeyGpsDistance = "gpsDistance";

    //Кол-во секунд, через которое будут удаляться старые координаты
    private const string KeyExpirationDuration = "expirationDuration";
    private const string KeyOfflineSiteLogin = "offline_site_login";
    private const string KeyAnswersNumber = "answers_number";
    private const string KeyPacketsNumber = "packets_number";
    private const string KeyPacketSize = "packet_size";
    private const string KeyAutoLoginAfter = "auto_login_after";
    private const string KeyAutoLogoutAfter = "auto_logout_after";
    private const string KeyNotApplicableFeature = "not_applicable_feature";
    private const string KeyOffLocnPhotoChecking = "off_locn_photo_checking";
    private const string KeyReportStartedOffLocationChecking = "report_started_off_location_checking";
    private const string KeySavePhotoOrigSize = "save_photo_orig_size";
    private const string KeyLoginText = "login_text";
    private const string KeyWrongLocationAvailable = "wrong_location_available";
    private const string KeyUpdatesPath = "updates_path";
    private const string KeySendAutoLogin = "send_auto_login";
    private const string KeyEventAttachPath = "event_attach_path";
    private const string KeyCoAttachPath = "co_attach_path";
    private const string KeyRadius = "radius";
    private const string KeyCoCachingInfo = "co_caching_info";
    private const string KeySchedulerUpdateInterval = "scheduler_update_interval";
    private const string KeyNotificationsUpdateInterval = "notifications_update_interval";
    private const string KeyCoUpdateInterval = "co_update_interval";
    private const string KeyCoSync = "co_sync";
    private const string KeyCiUpdateInterval = "custom_record_update_interval";
    private const string KeyTrackingZoom = "tracking_zoom";
    private const string KeyDateTimeFormat = "co_date_time_format";
    private const string KeyAllowChangeSearchSettings = "allow_to_change_search_settings";
    private const string KeyNumberCharsPerformSearch = "number_of_chars_to_perform_search";
    private const string KeyInputDelayPerformSearch = "input_delay_to_perform_search";
    private const string KeyHeaderPackageInfo = "header_package_info";
    private const string KeyCoLimitRecordsForSinglePacket = "co_limit_records_for_single_packet";
    private const string KeyCustomSyncRecordsLimit = "custom_sync_records_limit";
    private const string KeyCoEngine = "co_engine";
    private const string KeyModelSyncExclude = "model_sync_exclude";
    private const string KeyVarTypes = "var_types";
    private const string KeyWatermark = "watermark";
    private const string KeyProjectName = "project_name";
    private const string KeyAutoUpdateVersionName = "auto_update_version_name_ios";
    private const string KeyAutoUpdateManifestPath = "auto_update_manifest_path_ios";

    // Default limit of input wait to perform search [sec]
    private const int DefaultInputDelayPerformSearch = 2;

    // Default limit of minimal number of chars to perform search
    private const int DefaultNumberCharsPerformSearch = 3;

    /// <summary>
    /// Public so other code can use the same fallback. CoLimitRecordsForSinglePacket returns it
    /// when the payload value is missing, zero or negative.
    /// </summary>
    public const int DefaultCoLimitRecordsForSinglePacket = 15;
    /// <summary>
    /// Used by CustomSyncRecordsLimit only when the key is missing; an explicit 0 from the payload
    /// is returned as 0.
    /// </summary>
    private const int DefaultCustomSyncRecordsLimit = 1000;
    /// <summary>
    /// Returned by CoEngine only when the key is missing.
    /// </summary>
    private const float DefaultCoEngine = 1.0f;

    /// <summary>
    /// Nullable numbers let a missing key differ from 0 in the data, although most properties below
    /// collapse both to 0.
    /// </summary>
    [DataMember(Name = KeyTrackingInterval)]
    protected int? _trackingInterval;

    [DataMember(Name = KeyOvertime)]
    protected SettingOvertime _overtime;

    [DataMember(Name = KeyGpsFreshFix)]
    protected GpsFreshFix _gpsFreshFix;

    [DataMember(Name = KeyLogoCustomer)]
    protected LogoCustomerOrPartner _logoCustomer;

    [DataMember(Name = KeyLogoPartner)]
    protected LogoCustomerOrPartner _logoPartner;

    [DataMember(Name = KeySendReportCoordinates)]
    protected bool _sendReportCoordinates;

    [DataMember(Name = KeySafetyMode)]
    protected bool _safetyMode;

    [DataMember(Name = KeySafetyPeriod)]
    protected int? _safetyPeriod;

    [DataMember(Name = KeyShiftTime)]
    protected string _shiftTime;

    [DataMember(Name = KeySyncMandatoryTemplatesPeriod)]
    protected int? _syncMandatoryTemplatesPeriod;

    /// <summary>
    /// Initialized to true so a newly built instance counts as enabled; a false in the payload
    /// overrides it.
    /// </summary>
    [DataMember(Name = KeyGpsForceOn)]
    protected bool _gpsForceOn = true;

    /// <summary>
    /// Bound to the agps_force_on key even though the field and its property are named Gls.
    /// </summary>
    [DataMember(Name = KeyAgpsForceOn)]
    protected bool _glsForceOn = true;

    [DataMember(Name = KeyForbidFakeGps)]
    protected bool _forbidFakeGps;

    [DataMember(Name = KeyTrackingAllPackage)]
    protected bool _trackingAllPackage;

    [DataMember(Name = KeyNormalGpsUpdateTime)]
    protected int? _normalGpsUpdateTime;

    [DataMember(Name = KeyGpsDistance)]
    protected int? _gpsDistance;

    [DataMember(Name = KeyExpirationDuration)]
    protected int? _expirationDuration;

    [DataMember(Name = KeyOfflineSiteLogin)]
    protected bool _offlineSiteLogin;

    [DataMember(Name = KeyAnswersNumber)]
    protected int? _answerNumber;

    [DataMember(Name = KeyPacketsNumber)]
    protected int? _packetNumber;

    [DataMember(Name = KeyPacketSize)]
    protected int? _packetSize;


    /// <summary>
    /// Количество минут, через которое система выйдет автоматически после активности пользователя в приложении
    /// </summary>
    [DataMember(Name = KeyAutoLoginAfter)]
    protected int? _autoLoginAfter;

    /// <summary>
    /// Количество минут, молчания пользователя в приложении, через которое система выйдет автоматически
    /// </summary>
    [DataMember(Name = KeyAutoLogoutAfter)]
    protected int? _autoLogoutAfter;

    [DataMember(Name = KeyNotApplicableFeature)]
    protected bool _notApplicableFeature;

    [DataMember(Name = KeyOffLocnPhotoChecking)]
    protected bool _offLocnPhotoChecking;

    [DataMember(Name = KeyReportStartedOffLocationChecking)]
    protected bool _reportStartedOffLocationChecking;

    [DataMember(Name = KeySavePhotoOrigSize)]
    protected bool _savePhotoOrigSize;

    [DataMember(Name = KeyLoginText)]
    protected string _loginText;

    [DataMember(Name = KeyWrongLocationAvailable)]
    protected bool _wrongLocationAvailable;

    [DataMember(Name = KeyUpdatesPath)]
    protected string _updatePath;

    [DataMember(Name = KeySendAutoLogin)]
    protected bool _sendAutoLogin;

    [DataMember(Name = KeyEventAttachPath)]
    protected string _eventAttachPath;

    [DataMember(Name = KeyCoAttachPath)]
    protected string _coAttachPath;

    /// <summary>
    /// A double, separate from the integer radius inside GpsFreshFix; the two come from different
    /// keys.
    /// </summary>
    [DataMember(Name = KeyRadius)]
    protected double _radius;

    /// <summary>
    /// Stays null when the key is missing, and CoCachingInfo returns it as is, unlike
    /// ModelSyncExclude.
    /// </summary>
    [DataMember(Name = KeyCoCachingInfo)]
    protected IList<CoCachingInfoBean> _coCachingInfo;

    [DataMember(Name = KeySchedulerUpdateInterval)]
    protected int? _schedulerUpdateInterval;

    [DataMember(Name = KeyNotificationsUpdateInterval)]
    protected int? _notificationsUpdateInterval;

    [DataMember(Name = KeyCoUpdateInterval)]
    protected int? _coUpdateInterval;

    // параметр не используется (на клиенте закладка SYNC перенесена в Statistics)
    [DataMember(Name = KeyCoSync)]
    protected string _coSync;

    [DataMember(Name = KeyCiUpdateInterval)]
    protected int? _ciUpdateInterval;

    [DataMember(Name = KeyTrackingZoom)]
    protected int? _trackingZoom;

    [DataMember(Name = KeyDateTimeFormat)]
    protected string _coDateTimeFormat;

    /// <summary>
    /// Nullable so that a missing key can read as true in AllowChangeSearchSettings.
    /// </summary>
    [DataMember(Name = KeyAllowChangeSearchSettings)]
    protected bool? _allowChangeSearchSettings;

    [DataMember(Name = KeyNumberCharsPerformSearch)]
    protected int? _numberCharsPerformSearch;

    [DataMember(Name = KeyInputDelayPerformSearch)]
    protected int? _inputDelayPerformSearch;

    [DataMember(Name = KeyHeaderPackageInfo)]
    protected bool _headerPackageInfo;

    [DataMember(Name = KeyCoLimitRecordsForSinglePacket)]
    protected int? _coLimitRecordsForSinglePacket;

    [DataMember(Name = KeyCustomSyncRecordsLimit)]
    protected int? _customSyncRecordsLimit;

    [DataMember(Name = KeyCoEngine)]
    protected float? _coEngine;

    /// <summary>
    /// Stays null in the field when the key is missing; only the property substitutes an empty
    /// list.
    /// </summary>
    [DataMember(Name = KeyModelSyncExclude)]
    protected IList<string> _modelSyncExclude;

    [DataMember(Name = KeyVarTypes)]
    protected VariableTypes _varTypes;

    [DataMember(Name = KeyWatermark)]
    protected WatermarkSettings _watermark;

    [DataMember(Name = KeyProjectName)]
    protected string _projectName;

    [DataMember(Name = KeyAutoUpdateVersionName)]
    protected string _autoUpdateVersionName;

    [DataMember(Name = KeyAutoUpdateManifestPath)]
    protected string _autoUpdateManifestPath;

    /// <summary>
    /// A missing value reads as 0 here and in every other int property below that uses ?? 0.
    /// </summary>
    public int TrackingInterval => _trackingInterval ?? 0;

    /// <summary>
    /// Object and string properties return null when their key was missing, so callers must check
    /// before use.
    /// </summary>
    public SettingOvertime Overtime => _overtime;
    public GpsFreshFix GpsFreshFix => _gpsFreshFix;
    public LogoCustomerOrPartner LogoCustomer => _logoCustomer;
    public LogoCustomerOrPartner LogoPartner => _logoPartner;
    public bool SendReportCoordinates => _sendReportCoordinates;
    public bool SafetyMode => _safetyMode;
    public int SafetyPeriod => _safetyPeriod ?? 0;
    public string ShiftTime => _shiftTime;
    public int SyncMandatoryTemplatesPeriod => _syncMandatoryTemplatesPeriod ?? 0;
    public bool GpsForceOn => _gpsForceOn;
    public bool GlsForceOn => _glsForceOn;
    public bool ForbidFakeGps => _forbidFakeGps;
    public bool TrackingAllPackage => _trackingAllPackage;
    public int NormalGpsUpdateTime => _normalGpsUpdateTime ?? 0;
    public int GpsDistance => _gpsDistance ?? 0;
    public int ExpirationDuration => _expirationDuration ?? 0;
    public bool OfflineSiteLogin => _offlineSiteLogin;
    public int AnswerNumber => _answerNumber ?? 0;
    public int PacketNumber => _packetNumber ?? 0;
    public int PacketSize => _packetSize ?? 0;
    public int AutoLoginAfter => _autoLoginAfter ?? 0;
    public int AutoLogoutAfter => _autoLogoutAfter ?? 0;
    public bool NotApplicableFeature => _notApplicableFeature;
    public bool OffLocnPhotoChecking => _offLocnPhotoChecking;
    public bool ReportStartedOffLocationChecking => _reportStartedOffLocationChecking;
    public bool SavePhotoOrigSize => _savePhotoOrigSize;
    public string LoginText => _loginText;
    public bool WrongLocationAvailable => _wrongLocationAvailable;
    public string UpdatePath => _updatePath;
    public bool SendAutoLogin => _sendAutoLogin;
    public string EventAttachPath => _eventAttachPath;
    public string CoAttachPath => _coAttachPath;
    public double Radius => _radius;
    public IList<CoCachingInfoBean> CoCachingInfo => _coCachingInfo;
    public int SchedulerUpdateInterval => _schedulerUpdateInterval ?? 0;
    public int NotificationsUpdateInterval => _notificationsUpdateInterval ?? 0;
    public int CoUpdateInterval => _coUpdateInterval ?? 0;
    public string CoSync => _coSync;
    public int CiUpdateInterval => _ciUpdateInterval ?? 0;
    public int TrackingZoom => _trackingZoom ?? 0;

    /// <summary>
    /// The first read with a missing format stores the default in the field, so later reads and any
    /// later serialization see it. The default contains none of the converted tokens and passes
    /// through unchanged.
    /// </summary>
    public string CoDateTimeFormat =>
        FromEcmaScriptToSdfPattern(_coDateTimeFormat ?? (_coDateTimeFormat = "dd/MM/yyyy HH:mm:ss"));

    /// <summary>
    /// A missing value gives true; only an explicit false turns it off.
    /// </summary>
    public bool AllowChangeSearchSettings => _allowChangeSearchSettings.GetValueOrDefault(true);

    /// <summary>
    /// Acts as a lower bound: a missing value or 1 gives 3, while 5 stays 5.
    /// </summary>
    public int NumberCharsPerformSearch => Math.Max(_numberCharsPerformSearch.GetValueOrDefault(), DefaultNumberCharsPerformSearch);

    /// <summary>
    /// The same lower bound with 2: a missing value or 0 gives 2, while 4 stays 4.
    /// </summary>
    public int InputDelayPerformSearch => Math.Max(_inputDelayPerformSearch.GetValueOrDefault(), DefaultInputDelayPerformSearch);

    public bool HeaderPackageInfo => _headerPackageInfo;

    public int CoLimitRecordsForSinglePacket
    {
        get
        {
            var limit = _coLimitRecordsForSinglePacket.GetValueOrDefault();
            // A missing value, 0 or -5 all give 15; any positive value, e.g. 40, is returned
            // unchanged.
            return limit <= 0 ? DefaultCoLimitRecordsForSinglePacket : limit;
        }
    }

    public int CustomSyncRecordsLimit => _customSyncRecordsLimit.GetValueOrDefault(DefaultCustomSyncRecordsLimit);

    /// <summary>
    /// A missing value gives 1.0; any explicit value, including 0, is kept.
    /// </summary>
    public float CoEngine => _coEngine.GetValueOrDefault(DefaultCoEngine);

    /// <summary>
    /// A missing list yields a new empty list on every read, so items added to it are not kept.
    /// </summary>
    public IList<string> ModelSyncExclude => _modelSyncExclude ?? new List<string>();

    /// <summary>
    /// Likewise builds a fresh VariableTypes, whose Integer is null, on every read when the key was
    /// missing.
    /// </summary>
    public VariableTypes VarTypes => _varTypes ?? new VariableTypes();

    public WatermarkSettings Watermark => _watermark;

    public string ProjectName => _projectName;

    public string AutoUpdateVersionName => _autoUpdateVersionName;

    public string AutoUpdateManifestPath => _autoUpdateManifestPath;

    /// <summary>
    /// Replacements run in order, so "YYYY-MM-DDTHH:mm:ss.sss" becomes "yyyy-MM-dd'T'HH:mm:ss.SSS".
    /// Every uppercase T anywhere in the pattern is wrapped in quotes this way.
    /// </summary>
    private static string FromEcmaScriptToSdfPattern(string pattern) => pattern
        .Replace("YYYY", "yyyy")
        .Replace("DD", "dd")
        .Replace("sss", "SSS")
        .Replace("T", "'T'");
}
