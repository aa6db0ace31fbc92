/*
 * Read-only view of the remote settings for one user, as returned by the remote settings model and
 * controller. Every member is a getter, so code holding this interface cannot change the values.
 * Writes go through RemoteSettings objects passed to the model or the DAO.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans
{
    public interface IRemoteSettingsReadOnly
    {
        int TrackingInterval { get; }

        /// <summary>
        /// Several members are nested objects rather than scalars: overtime, the fresh fix, both
        /// logos, the variable types and the watermark.
        /// </summary>
        SettingOvertime Overtime { get; }

        GpsFreshFix GpsFreshFix { get; }

        LogoCustomerOrPartner LogoCustomer { get; }

        LogoCustomerOrPartner LogoPartner { get; }

        bool SendReportCoordinates { get; }

        bool SafetyMode { get; }

        int SafetyPeriod { get; }

        /// <summary>
        /// ShiftTime is a string rather than a number or a time type.
        /// </summary>
        string ShiftTime { get; }

        int SyncMandatoryTemplatesPeriod { get; }

        bool GpsForceOn { get; }

        bool GlsForceOn { get; }

        bool ForbidFakeGps { get; }

        bool TrackingAllPackage { get; }

        int NormalGpsUpdateTime { get; }

        int GpsDistance { get; }

        int ExpirationDuration { get; }

        bool OfflineSiteLogin { get; }

        int AnswerNumber { get; }

        int PacketNumber { get; }

        int PacketSize { get; }

        int AutoLoginAfter { get; }

        int AutoLogoutAfter { get; }

        bool NotApplicableFeature { get; }

        bool OffLocnPhotoChecking { get; }

        bool ReportStartedOffLocationChecking { get; }
        bool SavePhotoOrigSize { get; }

        string LoginText { get; }

        bool WrongLocationAvailable { get; }

        string UpdatePath { get; }

        bool SendAutoLogin { get; }

        string EventAttachPath { get; }

        string CoAttachPath { get; }

        double Radius { get; }

        IList<CoCachingInfoBean> CoCachingInfo { get; }

        int SchedulerUpdateInterval { get; }
        
        int NotificationsUpdateInterval { get; }

        int CoUpdateInterval { get; }
        
        int CiUpdateInterval { get; }

        string CoSync { get; }

        int TrackingZoom { get; }

        string CoDateTimeFormat { get; }

        bool AllowChangeSearchSettings { get; }

        int NumberCharsPerformSearch { get; }

        int InputDelayPerformSearch { get; }

        bool HeaderPackageInfo { get; }

        int CoLimitRecordsForSinglePacket { get; }

        int CustomSyncRecordsLimit { get; }

        /// <summary>
        /// CoEngine is a float. Besides it, Radius is the only non-integer numeric setting, and it
        /// is a double.
        /// </summary>
        float CoEngine { get; }

        /// <summary>
        /// ModelSyncExclude and CoCachingInfo are the only list-valued settings.
        /// </summary>
        IList<string> ModelSyncExclude { get; }

        VariableTypes VarTypes { get; }

        WatermarkSettings Watermark { get; }

        string ProjectName { get; }

        string AutoUpdateVersionName { get; }

        string AutoUpdateManifestPath { get; }
    }
}
