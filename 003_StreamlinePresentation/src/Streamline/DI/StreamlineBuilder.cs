/*
 * Builds the application's dependency container. The constructor creates a TinyDependencyInjection
 * instance, and Build registers interface bindings on it in a fixed sequence and then returns it.
 * Most calls map an interface to an implementation type. At several points Build resolves an
 * interface it has just bound with Get and binds the resulting object as the target of further
 * interfaces; the settings, database manager, net manager, user profile model, custom instance DAO
 * and custom instance controller are reused this way. Build also sets a static logger factory, and
 * after the last binding it updates the database connection from the settings host and calls
 * ConstructJsEnvironmentBuilder.
 */
using System;

using Zenralix.Implementations.Components.ActivityEvents.Standard.Controllers;
using Zenralix.Implementations.Components.ActivityEvents.Standard.Models;
using Zenralix.Implementations.Components.ActivityEvents.Standard.Models.Dao;
using Zenralix.Implementations.Components.ApplicationSettings.Standard.Controllers;
using Zenralix.Implementations.Components.ApplicationSettings.Standard.Models;
using Zenralix.Implementations.Components.ApplicationSettings.Standard.Models.Dao;
using Zenralix.Implementations.Components.ApplicationStateResources.Standard;
using Zenralix.Implementations.Components.ApplicationStateResources.Standard.Model.Dao;
using Zenralix.Implementations.Components.BusinessLogics.ActionExecutionLogics.Standard;
using Zenralix.Implementations.Components.BusinessLogics.Cache.Standard;
using Zenralix.Implementations.Components.BusinessLogics.GeoJsonBusinessLogics.Standard;
using Zenralix.Implementations.Components.BusinessLogics.GeoJsonBusinessLogics.Standard.Operations;
using Zenralix.Implementations.Components.BusinessLogics.InstanceViews.Standard;
using Zenralix.Implementations.Components.Compilations.Standard.Controllers;
using Zenralix.Implementations.Components.Compilations.Standard.Models;
using Zenralix.Implementations.Components.Compilations.Standard.Models.Dto;
using Zenralix.Implementations.Components.Custom.Actions.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Actions.Standard.Models;
using Zenralix.Implementations.Components.Custom.Actions.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Actions.Standard.Writers;
using Zenralix.Implementations.Components.Custom.Appearances.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Appearances.Standard.Models;
using Zenralix.Implementations.Components.Custom.Appearances.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Appearances.Standard.Writers;
using Zenralix.Implementations.Components.Custom.CoReports.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.CoReports.Standard.Models;
using Zenralix.Implementations.Components.Custom.CoReports.Standard.Models.Dao.SqLiteNet;
using Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Models;
using Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Helpers;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Fields.Standard.Writers;
using Zenralix.Implementations.Components.Custom.Filters.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Filters.Standard.Models;
using Zenralix.Implementations.Components.Custom.Filters.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Filters.Standard.Writers;
using Zenralix.Implementations.Components.Custom.Forms.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Forms.Standard.Models;
using Zenralix.Implementations.Components.Custom.Forms.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Forms.Standard.Writers;
using Zenralix.Implementations.Components.Custom.GeoJsons.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.GeoJsons.Standard.Models;
using Zenralix.Implementations.Components.Custom.GeoJsons.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.GlobalScripts.Standard.Dao;
using Zenralix.Implementations.Components.Custom.GlobalScripts.Standard.Resources;
using Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Models;
using Zenralix.Implementations.Components.Custom.InstanceMapViews.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models;
using Zenralix.Implementations.Components.Custom.InstanceNotifications.Standard.Models.Dao.SqLiteNet;
using Zenralix.Implementations.Components.Custom.InstanceQuickCaches.Standard.Dao;
using Zenralix.Implementations.Components.Custom.InstanceQuickCaches.Standard.Resources;
using Zenralix.Implementations.Components.Custom.InstanceReferenceViews.Standard.Dao;
using Zenralix.Implementations.Components.Custom.InstanceReferenceViews.Standard.Resources;
using Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models;
using Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Factories;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao.SqLiteNet;
using Zenralix.Implementations.Components.Custom.Layouts.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Layouts.Standard.Models;
using Zenralix.Implementations.Components.Custom.Layouts.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Layouts.Standard.Writers;
using Zenralix.Implementations.Components.Custom.MapViewCaches.Standard;
using Zenralix.Implementations.Components.Custom.Objects.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Objects.Standard.Models;
using Zenralix.Implementations.Components.Custom.Objects.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Objects.Standard.Writers;
using Zenralix.Implementations.Components.Custom.Permissions.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Permissions.Standard.Models;
using Zenralix.Implementations.Components.Custom.Permissions.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Permissions.Standard.Writers;
using Zenralix.Implementations.Components.Custom.Presavers.Standard.Models.Dao.SqLiteNet;
using Zenralix.Implementations.Components.Custom.Presavers.Standard.Resources;
using Zenralix.Implementations.Components.Custom.Privileges.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Privileges.Standard.Models;
using Zenralix.Implementations.Components.Custom.Privileges.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Translations.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Translations.Standard.Models;
using Zenralix.Implementations.Components.Custom.Translations.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Translations.Standard.Writers;
using Zenralix.Implementations.Components.Custom.UIRules.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.UIRules.Standard.Models;
using Zenralix.Implementations.Components.Custom.UIRules.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.UIRules.Standard.Writers;
using Zenralix.Implementations.Components.Custom.USchedulers.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Views.Standard.Controllers;
using Zenralix.Implementations.Components.Custom.Views.Standard.Models;
using Zenralix.Implementations.Components.Custom.Views.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Views.Standard.Writers;
using Zenralix.Implementations.Components.DbManager.SqLiteNetPcl;
using Zenralix.Implementations.Components.Events.Standard.Controllers;
using Zenralix.Implementations.Components.Events.Standard.Models;
using Zenralix.Implementations.Components.Events.Standard.Models.Dao;
using Zenralix.Implementations.Components.JsEnvironments.Standard;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Logics;
using Zenralix.Implementations.Components.Logger.AppLoggersNLog;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Connection;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Parser;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.RequestParams;
using Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.TransmissionManagers;
using Zenralix.Implementations.Components.NetworkStatuses.Standard.Controllers;
using Zenralix.Implementations.Components.NetworkStatuses.Standard.Models;
using Zenralix.Implementations.Components.Services.Authorization.Base;
using Zenralix.Implementations.Components.Services.CustomInstanceMapViewSynchronisation.Standard;
using Zenralix.Implementations.Components.Services.CustomObjectSynchronisation.Standard;
using Zenralix.Implementations.Components.Services.CustomRecordSynchronisation.Standard;
using Zenralix.Implementations.Components.Services.FilterCalculation.Standard;
using Zenralix.Implementations.Components.Services.LocationStateChecker.Standard;
using Zenralix.Implementations.Components.Services.Notification.Standard;
using Zenralix.Implementations.Components.Services.PositionTracking.Standard;
using Zenralix.Implementations.Components.Services.ResourcesSynchronisation.Standard;
using Zenralix.Implementations.Components.Services.SchedulerComponents.Configurators.Standard;
using Zenralix.Implementations.Components.Services.SchedulerComponents.Scheduler.Standard;
using Zenralix.Implementations.Components.Services.Update.Standard;
using Zenralix.Implementations.Components.Services.Crypto.Standard;
using Zenralix.Implementations.Components.SlSites.Standard.Controllers;
using Zenralix.Implementations.Components.SlSites.Standard.Models;
using Zenralix.Implementations.Components.SlSites.Standard.Models.Dao;
using Zenralix.Implementations.Components.Templates.Standard.Controllers;
using Zenralix.Implementations.Components.Templates.Standard.Models;
using Zenralix.Implementations.Components.Templates.Standard.Models.Dao;
using Zenralix.Implementations.Components.TimeProviders.Standard;
using Zenralix.Implementations.Components.UserProfiles.Standard.Controllers;
using Zenralix.Implementations.Components.UserProfiles.Standard.Models;
using Zenralix.Implementations.Components.UserProfiles.Standard.Models.Dao;
using Zenralix.Implementations.Components.Users.Standard.Controllers;
using Zenralix.Implementations.Components.Users.Standard.Models;
using Zenralix.Implementations.Components.Users.Standard.Models.Dao;
using Zenralix.Implementations.Components.VersionProviders.Standard;
using Zenralix.Implementations.Components.Workers.CustomSyncTasks.Standard;
using Zenralix.Implementations.Components.Workers.DataCaching.Quick.Standard;
using Zenralix.Implementations.Components.Workers.MetadataArchive.Standard;
using Zenralix.Implementations.Components.Workers.PeriodicSync.Standard;
using Zenralix.Implementations.Components.Workers.TranslationsArchive.Standard;
using Zenralix.Implementations.DependencyInjection;
using Zenralix.Implementations.Presenters.Bucket.Standard;
using Zenralix.Implementations.Presenters.CalendarPresenters.Standard;
using Zenralix.Implementations.Presenters.ChangePassword.Standard;
using Zenralix.Implementations.Presenters.CoReportPresenter.Standard;
using Zenralix.Implementations.Presenters.ConnectorGraph.Standard;
using Zenralix.Implementations.Presenters.CreateNewEvent.Standard;
using Zenralix.Implementations.Presenters.CustomAttachmentsItemsOperations.Standard;
using Zenralix.Implementations.Presenters.CustomObjectFormActions.Standard;
using Zenralix.Implementations.Presenters.CustomObjectForm.Standard;
using Zenralix.Implementations.Presenters.CustomObjectsList.Standard;
using Zenralix.Implementations.Presenters.CustomViewActions.Standard;
using Zenralix.Implementations.Presenters.CustomViews.Standard;
using Zenralix.Implementations.Presenters.DebugMode.Standard;
using Zenralix.Implementations.Presenters.EventSchedulerFE.Standard;
using Zenralix.Implementations.Presenters.ForgotPassword.Standard;
using Zenralix.Implementations.Presenters.GeoJsonPresenters.Standard;
using Zenralix.Implementations.Presenters.JsBgActions.Standard;
using Zenralix.Implementations.Presenters.JsUiActions.Standard;
using Zenralix.Implementations.Presenters.MapCo2Presenters.Optimized;
using Zenralix.Implementations.Presenters.MapCo2Presenters.Standard;
using Zenralix.Implementations.Presenters.MapPresenters.Standard;
using Zenralix.Implementations.Presenters.MoreMenu.Standard;
using Zenralix.Implementations.Presenters.NotificationPanel.Standard;
using Zenralix.Implementations.Presenters.SchedulerFe.Standard;
using Zenralix.Implementations.Presenters.ServerSync.Standard;
using Zenralix.Implementations.Presenters.Settings.Standard;
using Zenralix.Implementations.Presenters.SpinnerItems.Standard;
using Zenralix.Implementations.Presenters.TabBar.Standard;
using Zenralix.Implementations.Presenters.TXPresenters;
using Zenralix.Implementations.Presenters.UserInfo.Standard;

using Zenralix.Interfaces.Components.ActivityEvents.Controllers;
using Zenralix.Interfaces.Components.ActivityEvents.Models;
using Zenralix.Interfaces.Components.ActivityEvents.Models.Dao;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.ApplicationSettings.Models;
using Zenralix.Interfaces.Components.ApplicationSettings.Models.Dao;
using Zenralix.Interfaces.Components.ApplicationStateResources;
using Zenralix.Interfaces.Components.ApplicationStateResources.Dao;
using Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Operations;
using Zenralix.Interfaces.Components.BusinessLogics.InstanceViews;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.DeviceManagers;
using Zenralix.Interfaces.Components.CommonComponents.IImageTransformDecorators;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Compilations.Controllers;
using Zenralix.Interfaces.Components.Compilations.Models;
using Zenralix.Interfaces.Components.Compilations.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Actions.Models;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Actions.Writers;
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Appearances.Models;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Appearances.Writers;
using Zenralix.Interfaces.Components.Custom.CoReports.Controllers;
using Zenralix.Interfaces.Components.Custom.CoReports.Models;
using Zenralix.Interfaces.Components.Custom.CoReports.Models.Dao;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Controllers;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Helpers;
using Zenralix.Interfaces.Components.Custom.Fields.Models;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Fields.Writers;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Filters.Models;
using Zenralix.Interfaces.Components.Custom.Filters.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Filters.Writers;
using Zenralix.Interfaces.Components.Custom.Forms.Controllers;
using Zenralix.Interfaces.Components.Custom.Forms.Models;
using Zenralix.Interfaces.Components.Custom.Forms.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Forms.Writers;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Dao;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Beans;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Dao;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Resources;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Resources;
using Zenralix.Interfaces.Components.Custom.InstanceReferenceViews.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceReferenceViews.Resources;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Instances.Models;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Layouts.Controllers;
using Zenralix.Interfaces.Components.Custom.Layouts.Models;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Layouts.Writers;
using Zenralix.Interfaces.Components.Custom.MapViewCaches;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Objects.Writers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Permissions.Writers;
using Zenralix.Interfaces.Components.Custom.Presavers.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.Privileges.Controllers;
using Zenralix.Interfaces.Components.Custom.Privileges.Models;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Translations.Controllers;
using Zenralix.Interfaces.Components.Custom.Translations.Models;
using Zenralix.Interfaces.Components.Custom.Translations.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Translations.Writers;
using Zenralix.Interfaces.Components.Custom.UIRules.Controllers;
using Zenralix.Interfaces.Components.Custom.UIRules.Models;
using Zenralix.Interfaces.Components.Custom.UIRules.Models.Dao;
using Zenralix.Interfaces.Components.Custom.UIRules.Writers;
using Zenralix.Interfaces.Components.Custom.USchedulers.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models;
using Zenralix.Interfaces.Components.Custom.Views.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Views.Writers;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Events.Controllers;
using Zenralix.Interfaces.Components.Events.Models;
using Zenralix.Interfaces.Components.Events.Models.Dao;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Logics;
using Zenralix.Interfaces.Components.JsEnvironmentConstructors.Utils;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Connection;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Network.TransmissionManagers;
using Zenralix.Interfaces.Components.NetworkStatuses.Controllers;
using Zenralix.Interfaces.Components.NetworkStatuses.Models;
using Zenralix.Interfaces.Components.Services.Authorization;
using Zenralix.Interfaces.Components.Services.CustomInstanceMapViewSynchronisation;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation;
using Zenralix.Interfaces.Components.Services.CustomRecordSynchronisation;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.Services.LocationStateChecker;
using Zenralix.Interfaces.Components.Services.MemoryOptimization;
using Zenralix.Interfaces.Components.Services.Notification;
using Zenralix.Interfaces.Components.Services.PositionTracking;
using Zenralix.Interfaces.Components.Services.ResourcesSynchronisation;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Configurators;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Scheduler;
using Zenralix.Interfaces.Components.Services.Time;
using Zenralix.Interfaces.Components.Services.Update;
using Zenralix.Interfaces.Components.Services.Crypto;
using Zenralix.Interfaces.Components.SlSites.Controllers;
using Zenralix.Interfaces.Components.SlSites.Models;
using Zenralix.Interfaces.Components.SlSites.Models.Dao;
using Zenralix.Interfaces.Components.Templates.Controllers;
using Zenralix.Interfaces.Components.Templates.Models;
using Zenralix.Interfaces.Components.Templates.Models.Dao;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.UserProfiles.Controllers;
using Zenralix.Interfaces.Components.UserProfiles.Models;
using Zenralix.Interfaces.Components.UserProfiles.Models.Dao;
using Zenralix.Interfaces.Components.Users.Controllers;
using Zenralix.Interfaces.Components.Users.Models;
using Zenralix.Interfaces.Components.Users.Models.Dao;
using Zenralix.Interfaces.Components.VersionProviders;
using Zenralix.Interfaces.Components.Workers.CustomSyncTasks;
using Zenralix.Interfaces.Components.Workers.DataCachingWorkers;
using Zenralix.Interfaces.Components.Workers.MetadataArchiveWorkers;
using Zenralix.Interfaces.Components.Workers.PeriodicSync;
using Zenralix.Interfaces.Components.Workers.TranslationsArchive;
using Zenralix.Interfaces.DependencyInjection;
using Zenralix.Interfaces.Presenters.Bucket;
using Zenralix.Interfaces.Presenters.CalendarPresenters;
using Zenralix.Interfaces.Presenters.ChangePassword;
using Zenralix.Interfaces.Presenters.Common.Helpers.EnterValueOperationHelpers;
using Zenralix.Interfaces.Presenters.CoReportPresenter;
using Zenralix.Interfaces.Presenters.ConnectorGraph;
using Zenralix.Interfaces.Presenters.CreateNewEvent;
using Zenralix.Interfaces.Presenters.CustomAttachmentsItemsOperations;
using Zenralix.Interfaces.Presenters.CustomObjectFormActions;
using Zenralix.Interfaces.Presenters.CustomObjectForm;
using Zenralix.Interfaces.Presenters.CustomObjectsList;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.DebugMode;
using Zenralix.Interfaces.Presenters.EventSchedulerFEPresenters;
using Zenralix.Interfaces.Presenters.ForgotPassword;
using Zenralix.Interfaces.Presenters.GeoJsonPresenters;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.MapCo2Presenters;
using Zenralix.Interfaces.Presenters.MapPresenters;
using Zenralix.Interfaces.Presenters.MoreMenu;
using Zenralix.Interfaces.Presenters.NotificationPanel;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.SchedulerFe;
using Zenralix.Interfaces.Presenters.ServerSync;
using Zenralix.Interfaces.Presenters.Settings;
using Zenralix.Interfaces.Presenters.SpinnerItems;
using Zenralix.Interfaces.Presenters.TabBar;
using Zenralix.Interfaces.Presenters.TXPresenters;
using Zenralix.Interfaces.Presenters.UserInfo;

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

namespace Streamline.DI
{
    /// <summary>
    /// Holds one container for its whole lifetime. Build fills that container and returns it, so
    /// the caller and the builder end up referring to the same object. Anything the caller binds
    /// afterwards goes into the container that already holds these registrations.
    /// </summary>
    public class StreamlineBuilder
    {
        /// <summary>
        /// Readonly and assigned only in the constructor. Each AddBinding and Get in Build and
        /// UpdateDbConnection goes through this one field, which is also the value Build returns.
        /// </summary>
        private readonly IDependencyInjection _instance;
        /// <summary>
        /// A field initializer, so it is computed once when the builder is created, before the
        /// constructor body runs. Build passes this stored value to the logger factory as its path
        /// argument. The logger therefore sees the folder as it was at construction time, not at
        /// the moment Build is called.
        /// </summary>
        private readonly string AppDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        /// <summary>
        /// Registers nothing. The container stays empty until Build runs, and because the field is
        /// private, Build is the only way a caller can get the container from this class.
        /// </summary>
        public StreamlineBuilder()
        {
            _instance=new TinyDependencyInjection();
        }

        /// <summary>
        /// Order matters here wherever Get is called partway through. Each Get resolves an
        /// interface bound a few lines earlier, and its result is then bound under other
        /// interfaces, so moving a binding below the Get that needs it leaves that Get with nothing
        /// to resolve. Calling Build twice repeats every AddBinding on the same container and
        /// reassigns the static logger factory. How repeated bindings behave is decided by the
        /// container.
        /// </summary>
        public IDependencyInjection Build()
        {
            // ВАЖНО
            // Список настроек может быть не полным.

            _instance.AddBinding(typeof(ILocationProvider), typeof(LocationProviderDroid));
            // The location provider and local notifications manager are bound by type together
            // with ISettings at the very start. Build never calls Get for either of them.
            _instance.AddBinding(typeof(ILocalNotificationsManager), typeof(LocalNotificationsManagerDroid));
            // This binding has to come before the Get on the next lines, which is the first place
            // Build resolves anything from the container.
            _instance.AddBinding(typeof(ISettings), typeof(SettingDefaultUser));

            // Resolved at once so that the one object it returns can be bound as the target of the
            // many settings interfaces that follow. Later lines bind the same local to server
            // time, users, activity events, sites and global scripts. UpdateDbConnection does not
            // reuse this local and calls Get<ISettings>() again.
            var settings = _instance.Get<ISettings>();
            
            // From here through the certificates binding, each settings interface is bound to the
            // object resolved above rather than to a type. A request for any of them therefore
            // leads to that single settings object and not to a separately built implementation.
            _instance.AddBinding(typeof(IUserProfileSettings), settings);
            _instance.AddBinding(typeof(IPhotosCompressionSettings), settings);
            _instance.AddBinding(typeof(ITabBarSettings), settings);
            _instance.AddBinding(typeof(ISyncCoSettings), settings);
            _instance.AddBinding(typeof(ISyncCiSettings), settings);
            _instance.AddBinding(typeof(IPositionTrackingSettings), settings);
            _instance.AddBinding(typeof(IConnectionCheckingSettings), settings);
            _instance.AddBinding(typeof(IMapViewSettings), settings);
            // This line has to stay above the logger factory setup below, which calls
            // Get<ILoggerSettings>(). If it were moved after that call, the Get would run while no
            // binding for ILoggerSettings existed yet.
            _instance.AddBinding(typeof(ILoggerSettings), settings);
            _instance.AddBinding(typeof(ISearchBehaviourSettings), settings);
            _instance.AddBinding(typeof(INotificationsSettings), settings);
            _instance.AddBinding(typeof(ITranslationSettings), settings);
            _instance.AddBinding(typeof(IDeviceSettings), settings);
            _instance.AddBinding(typeof(ILocationSettings), settings);
            _instance.AddBinding(typeof(IUpdateServiceSettings), settings);
            _instance.AddBinding(typeof(ISsoSettings), settings);
            _instance.AddBinding(typeof(ICertificatesSettings), settings);

            // МОДЕЛИ/DAO/КОНТРОЛЛЕРЫ
            // СЕРВИСЫ
            // МЕНЕДЖЕРЫ
            // ОПЕРАЦИИ
            // ПРЕЗЕНТЕРЫ

            _instance.AddBinding(typeof(IRemoteSettingsDao), typeof(RemoteSettingsDaoSqLiteNet));
            // The remote settings DAO, model and controller are bound by type in that order. Build
            // never asks for any of the three with Get, so no Get in this method depends on their
            // order among themselves.
            _instance.AddBinding(typeof(IRemoteSettingsModel), typeof(RemoteSettingsModelStandard));
            _instance.AddBinding(typeof(IRemoteSettingsController), typeof(RemoteSettingsControllerStandard));

            // Assigns a static property instead of adding a container binding. The factory is
            // built from the logger settings resolved through the container plus the documents
            // path captured at construction. Because the property is static, it lives outside this
            // container, and every Build call replaces it. It is set before all later Get calls,
            // so code that reads LoggerFactoryWrapper.LoggerFactory while those objects are being
            // resolved already finds a value.
            LoggerFactoryWrapper.LoggerFactory = new AppLoggerFactoryNLog(
                _instance.Get<ILoggerSettings>(),
                AppDocumentsPath);
            // The remote logger is bound by type just after the static factory is assigned. Build
            // does not resolve it.
            _instance.AddBinding(typeof(IRemoteLogger), typeof(AppCenterLogger));

            // The connection checker, localisation, storage, memory, image transform and device
            // bindings are type bindings only. Build resolves none of them directly, so their
            // relative order matters only to whatever resolves them later.
            _instance.AddBinding(typeof(IInternetConnectionChecker), typeof(InternetConnectionChecker));
            _instance.AddBinding(typeof(IL10NProvider), typeof(L10NProvider));
            _instance.AddBinding(typeof(IStorageManager), typeof(StorageManager));
            _instance.AddBinding(typeof(IMemoryOptimizationService), typeof(MemoryOptimizationService));
            _instance.AddBinding(typeof(IImageTransformDecoratorFactory), typeof(ImageTransformDecoratorFactory));
            _instance.AddBinding(typeof(IDeviceManager), typeof(DeviceManager));

            // IParser and IParserFactory each get their own type binding. Binding one does not
            // supply the other.
            _instance.AddBinding(typeof(IParser), typeof(ParserGeneral));
            _instance.AddBinding(typeof(IParserFactory), typeof(ParserFactory));
            _instance.AddBinding(typeof(IRequestParamsBuilder), typeof(RequestParamsBuilderJsonApi));
            // Only this binding and the two create-new-event bindings further down pass a third
            // argument, each time false; all other two-type calls leave it out. It changes how the
            // container registers the type, so keep it when moving or copying this line.
            _instance.AddBinding(typeof(IRequestParamsData), typeof(RequestParamsData), false);
            _instance.AddBinding(typeof(IAccessScriptChecker), typeof(AccessScriptChecker));
            _instance.AddBinding(typeof(IFileTransmissionManager), typeof(FileTransmissionManager));
            // IDbManager must be bound here, immediately before the Get on the next line resolves
            // it.
            _instance.AddBinding(typeof(IDbManager), typeof(DbManagerSqLiteNetPcl));
            // Resolved right after its binding so that the resulting object can be the target of
            // IDbConfig. The manager is reached again at the end of Build through that IDbConfig
            // binding, not through IDbManager.
            var dbManager = _instance.Get<IDbManager>();
            // IDbConfig is bound to the database manager object itself rather than to a type.
            // UpdateDbConnection calls Get<IDbConfig>() and then UpdateDbConnection on the result.
            // That call reaches the manager resolved above only while this binding stays an object
            // binding. Rebinding IDbConfig to a type would send it to whatever object the
            // container builds for that type.
            _instance.AddBinding(typeof(IDbConfig), dbManager);

            // Authorization, position tracking, location state checking, synchronisation,
            // notifications, filter calculation, server time, resources, version, update and
            // crypto are bound here. All of them are type bindings except IServerTimeConfig, and
            // Build calls Get on none of them.
            _instance.AddBinding(typeof(IAuthorizationService), typeof(AuthorizationService));
            _instance.AddBinding(typeof(IPositionTrackingService), typeof(PositionTrackingServiceStandard));
            _instance.AddBinding(typeof(ILocationStateCheckerService), typeof(LocationStateCheckerServiceStandard));
            // The object synchronisation service is registered under the extended interface
            // ICustomObjectSynchronisationServiceExtended. Code that asks for a different
            // synchronisation interface name gets nothing from this line.
            _instance.AddBinding(typeof(ICustomObjectSynchronisationServiceExtended), typeof(CustomObjectSynchronisationService));
            _instance.AddBinding(typeof(ICustomRecordSynchronisationService), typeof(CustomRecordSynchronisationServiceStandard));
            _instance.AddBinding(typeof(ICustomInstanceMapViewSynchronisationService), typeof(CustomInstanceMapViewSynchronisationServiceStandard));
            _instance.AddBinding(typeof(INotificationService), typeof(NotificationService));
            _instance.AddBinding(typeof(IFilterCalculationService), typeof(FilterCalculationServiceStandard));
            // Reuses the settings object from the start of Build. It sits here, away from the
            // other settings bindings, and that causes no problem because the object already
            // exists by this point.
            _instance.AddBinding(typeof(IServerTimeConfig), settings);
            // The read-only server time provider and the server time service are bound to two
            // separate types. A request for one interface does not lead to the class bound for the
            // other.
            _instance.AddBinding(typeof(IServerTimeProviderReadOnly), typeof(ServerTimeProviderTemp));
            _instance.AddBinding(typeof(IServerTimeService), typeof(ServerTimeService));
            _instance.AddBinding(typeof(IResourcesSynchronisationService), typeof(ResourcesSynchronisationServiceStandard));
            _instance.AddBinding(typeof(IVersionProvider), typeof(VersionProvider));
            _instance.AddBinding(typeof(IUpdateService), typeof(UpdateService));
            _instance.AddBinding(typeof(ICryptoService), typeof(CryptoService));

            // The net connection builder and net connection are bound before the net manager. If
            // the manager's construction draws on either of them, they are already registered when
            // the Get below runs.
            _instance.AddBinding(typeof(INetConnectionBuilder), typeof(NetConnectionBuilder));
            _instance.AddBinding(typeof(INetConnection), typeof(NetConnection));
            _instance.AddBinding(typeof(INetManager), typeof(NetManager));
            // Resolved straight after its binding so the resulting object can be bound as
            // INetworkSettings on the next line.
            var netManager = _instance.Get<INetManager>();
            // INetworkSettings points at the net manager object, not at the settings object used
            // for the other settings interfaces. Network settings therefore come from a different
            // object than, for example, IConnectionCheckingSettings or ICertificatesSettings.
            _instance.AddBinding(typeof(INetworkSettings), netManager);

            // The network status model and controller are type bindings with no Get between them.
            _instance.AddBinding(typeof(INetworkStatusModel), typeof(NetworkStatusModelStandard));
            _instance.AddBinding(typeof(INetworkStatusController), typeof(NetworkStatusControllerStandard));
            // The user profile DAO is bound before the model, and both are in place before the
            // model is resolved two lines down.
            _instance.AddBinding(typeof(IUserProfileDao), typeof(UserProfileDaoSqLiteNet));
            _instance.AddBinding(typeof(IUserProfileModel), typeof(UserProfileModelStandard));
            // Resolved now so that the read-only interface on the next line can be bound to this
            // model object instead of to a type.
            var userProfileModel = _instance.Get<IUserProfileModel>();
            // Both IUserProfileModel and IUserProfileModelReadOnly lead to the object resolved
            // above, so they share one model. The controller binding that follows is a type
            // binding.
            _instance.AddBinding(typeof(IUserProfileModelReadOnly), userProfileModel);
            _instance.AddBinding(typeof(IUserProfileController), typeof(UserProfileControllerStandard));
            _instance.AddBinding(typeof(IUserDao), typeof(UserDaoSqLiteNet));
            // Users configuration is one more interface bound to the settings object resolved at
            // the start. The user DAO, model and controller around it are type bindings.
            _instance.AddBinding(typeof(IUsersConfig), settings);
            _instance.AddBinding(typeof(IUserModel), typeof(UserModelStandard));
            _instance.AddBinding(typeof(IUserController), typeof(UserControllerStandard));
            // In the activity events group the controller is bound before its DAO, config and
            // model. Build resolves none of them, so this order is not required by anything in
            // this method.
            _instance.AddBinding(typeof(IActivityEventController), typeof(ActivityEventControllerStandard));
            _instance.AddBinding(typeof(IActivityEventDao), typeof(ActivityEventDaoSqLiteNet));
            // The activity event config is bound to the same settings object as the other
            // configuration interfaces.
            _instance.AddBinding(typeof(IActivityEventConfig), settings);
            _instance.AddBinding(typeof(IActivityEventModel), typeof(ActivityEventModelStandard));
            // The compilation, template and event groups each bind a DAO, a model and a controller
            // by type, in a different order within each group. None is resolved during Build.
            _instance.AddBinding(typeof(ICompilationDao), typeof(CompilationDaoSqLiteNet));
            _instance.AddBinding(typeof(ICompilationController), typeof(CompilationControllerStandard));
            _instance.AddBinding(typeof(ICompilationModel), typeof(CompilationModelStandard));
            _instance.AddBinding(typeof(ITemplateModel), typeof(TemplateModelStandard));
            _instance.AddBinding(typeof(ITemplateDao), typeof(TemplateDaoSqLiteNet));
            _instance.AddBinding(typeof(ITemplateController), typeof(TemplateControllerStandard));
            _instance.AddBinding(typeof(IEventModel), typeof(EventModelStandard));
            _instance.AddBinding(typeof(IEventDao), typeof(EventDaoSqLiteNet));
            _instance.AddBinding(typeof(IEventController), typeof(EventControllerStandard));
            _instance.AddBinding(typeof(ISlSiteModel), typeof(SlSiteModelStandard));
            _instance.AddBinding(typeof(ISlSiteDao), typeof(SlSiteDaoSqLiteNet));
            // The site config is once again the settings object, so changes in that object are
            // visible through ISlSiteConfig as well.
            _instance.AddBinding(typeof(ISlSiteConfig), settings);
            _instance.AddBinding(typeof(ISlSiteController), typeof(SlSiteControllerStandard));
            // The scheduler and its configurator are bound next to the data caching, metadata
            // archive, periodic sync, custom sync task and translations archive workers. All are
            // type bindings.
            _instance.AddBinding(typeof(IScheduler), typeof(SchedulerStandard));
            _instance.AddBinding(typeof(ISchedulerConfigurator), typeof(SchedulerConfigurator));
            _instance.AddBinding(typeof(IDataQuickCachingWorker), typeof(DataQuickCachingWorkerStandard));
            _instance.AddBinding(typeof(IMetadataArchiveWorker), typeof(MetadataArchiveWorkerStandard));
            // The records writer and the fields calculation helper are type bindings. Like the
            // workers around them, they are never resolved inside Build.
            _instance.AddBinding(typeof(ICoRecordsWriter), typeof(CoRecordsWriterStandard));
            _instance.AddBinding(typeof(IFieldsCalculationHelper), typeof(FieldsCalculationHelper));
            // Two periodic sync interfaces are bound side by side, each to its own type. A request
            // for IPeriodicSyncWorker does not yield the type bound to IPeriodicSyncWorkerOld, and
            // the reverse holds too.
            _instance.AddBinding(typeof(IPeriodicSyncWorker), typeof(PeriodicSyncWorkerStandard));
            _instance.AddBinding(typeof(IPeriodicSyncWorkerOld), typeof(PeriodicSyncWorkerOldStandard));
            _instance.AddBinding(typeof(ICustomSyncTasksWorker), typeof(CustomSyncTasksWorkerStandard));
            _instance.AddBinding(typeof(ITranslationsArchiveWorker), typeof(TranslationsArchiveWorkerStandard));
            // Presenters, presenter services and their operations start here. Up to the custom
            // instance DAO further down, every entry is a type binding.
            _instance.AddBinding(typeof(ISettingsPresenter), typeof(SettingsPresenterStandard));
            _instance.AddBinding(typeof(ISchedulerFeService), typeof(SchedulerFEService));
            _instance.AddBinding(typeof(ISchedulerFePresenter), typeof(SchedulerFePresenter));
            // The bucket service and bucket presenter are bound separately, service first.
            _instance.AddBinding(typeof(IBucketService), typeof(BucketService));
            _instance.AddBinding(typeof(IBucketPresenter), typeof(BucketPresenter));
            _instance.AddBinding(typeof(ITXManagerPresenter), typeof(TXManagerPresenter));
            // The create-new-event presenter and its operation pass the extra false argument,
            // matching the request params binding earlier. Every other presenter here uses the
            // two-argument form.
            _instance.AddBinding(typeof(ICreateNewEventPresenter), typeof(CreateNewEventPresenter), false);
            _instance.AddBinding(typeof(ICreateNewEventOperation), typeof(CreateNewEventOperation), false);
            // The event scheduler presenter data, the presenter and its send-report and
            // enter-value operations each get a separate binding. Changing one implementation type
            // leaves the others as they are.
            _instance.AddBinding(typeof(IEventSchedulerFEPresenterData), typeof(EventSchedulerFEPresenterData));
            _instance.AddBinding(typeof(IEventSchedulerFEPresenter), typeof(EventSchedulerFEPresenter));
            _instance.AddBinding(typeof(IEventSchedulerFESendReportOperation), typeof(EventSchedulerFESendReportOperation));
            _instance.AddBinding(typeof(IEventSchedulerFEEnterValueOperation), typeof(EventSchedulerFEEnterValueOperation));
            _instance.AddBinding(typeof(ITabBarPresenter), typeof(TabBarPresenter));
            _instance.AddBinding(typeof(IMoreMenuPresenter), typeof(MoreMenuPresenter));
            _instance.AddBinding(typeof(ICustomObjectsListPresenter), typeof(CustomObjectsListPresenter));
            _instance.AddBinding(typeof(IServerSyncOperation), typeof(ServerSyncOperation));
            _instance.AddBinding(typeof(ISpinnerItemPresenter), typeof(SpinnerItemPresenter));
            // Each of these view presenter interfaces is bound to its own Standard type. None of
            // them is routed through another's binding.
            _instance.AddBinding(typeof(ICustomViewPresenter), typeof(CustomViewPresenterStandard));
            _instance.AddBinding(typeof(ICustomRelatedViewPresenter), typeof(CustomRelatedViewPresenterStandard));
            _instance.AddBinding(typeof(ICustomReferenceViewPresenter), typeof(CustomReferenceViewPresenterStandard));
            _instance.AddBinding(typeof(ICustomGlobalReferenceViewPresenter), typeof(CustomGlobalReferenceViewPresenterStandard));
            _instance.AddBinding(typeof(ICustomJsGlobalReferenceViewPresenter), typeof(CustomJsGlobalReferenceViewPresenterStandard));
            _instance.AddBinding(typeof(ICustomRtlViewPresenter), typeof(CustomRtlViewPresenterStandard));
            _instance.AddBinding(typeof(ICustomAssociationTypeViewPresenter), typeof(CustomAssociationTypeViewPresenterStandard));
            _instance.AddBinding(typeof(ICustomAssociationViewPresenter), typeof(CustomAssociationViewPresenterStandard));
            // The enter-value and send operations for custom views are bound separately from the
            // custom view actions presenter.
            _instance.AddBinding(typeof(ICustomViewEnterValueOperation), typeof(CustomViewEnterValueOperationStandard));
            _instance.AddBinding(typeof(ICustomViewSendOperation), typeof(CustomViewSendOperationStandard));
            _instance.AddBinding(typeof(ICustomViewActionsPresenter), typeof(CustomViewActionsPresenterStandard));
            // Registered under the Extended interface name, like the object synchronisation
            // service. A request for a different form actions interface name is not served by this
            // line.
            _instance.AddBinding(typeof(ICustomObjectFormActionsPresenterExtended), typeof(CustomObjectFormActionsPresenter));
            // The form presenter data, the presenter, and the enter-value, send, save, delete,
            // attachment, comment and related operations each have their own type binding.
            _instance.AddBinding(typeof(ICustomObjectFormPresenterData), typeof(CustomObjectFormPresenterData));
            _instance.AddBinding(typeof(ICustomObjectFormPresenter), typeof(CustomObjectFormPresenter));
            _instance.AddBinding(typeof(ICustomObjectFormEnterValueOperation), typeof(CustomObjectFormEnterValueOperation));
            _instance.AddBinding(typeof(ICustomObjectFormSendOperation), typeof(CustomObjectFormSendOperation));
            _instance.AddBinding(typeof(ICustomObjectFormSaveOperation), typeof(CustomObjectFormSaveOperation));
            _instance.AddBinding(typeof(ICustomObjectFormDeleteOperation), typeof(CustomObjectFormDeleteOperation));
            _instance.AddBinding(typeof(ICustomObjectCreateAttachmentOperation), typeof(CustomObjectCreateAttachmentOperation));
            _instance.AddBinding(typeof(ICustomObjectDeleteAttachmentOperation), typeof(CustomObjectDeleteAttachmentOperation));
            _instance.AddBinding(typeof(ICustomObjectCreateCommentOperation), typeof(CustomObjectCreateCommentOperation));
            _instance.AddBinding(typeof(ICustomObjectFormRelatedOperation), typeof(CustomObjectFormRelatedOperation));
            _instance.AddBinding(typeof(ICustomAssociationFormPresenter), typeof(CustomAssociationFormPresenter));
            _instance.AddBinding(typeof(IFormItemsFactoryCreator), typeof(FormItemsFactoryCreator));
            _instance.AddBinding(typeof(IMakeCustomAttachmentsItemsOperation), typeof(MakeCustomAttachmentsItemsOperationStandard));
            _instance.AddBinding(typeof(IJsUiActionsPresenter), typeof(JsUiActionsPresenterStandard));
            _instance.AddBinding(typeof(IJsBgActionsPresenter), typeof(JsBgActionsPresenterStandard));
            _instance.AddBinding(typeof(IGeoJsonCreator), typeof(GeoJsonCreator));
            _instance.AddBinding(typeof(IMapPresenter), typeof(MapPresenterStandard));
            // Two map presenter interfaces are bound to different types. IMapCo2Presenter and
            // IMapCo2PresenterOptimized therefore resolve independently.
            _instance.AddBinding(typeof(IMapCo2Presenter), typeof(MapCo2PresenterStandard));
            _instance.AddBinding(typeof(IMapCo2PresenterOptimized), typeof(MapCo2PresenterOptimizedStandard));
            _instance.AddBinding(typeof(IChangePasswordPresenter), typeof(ChangePasswordPresenterStandard));
            _instance.AddBinding(typeof(IUserInfoPresenter), typeof(UserInfoPresenterStandard));
            _instance.AddBinding(typeof(IGeoJsonPresenter), typeof(GeoJsonPresenterStandard));
            _instance.AddBinding(typeof(ICoReportPresenter), typeof(CoReportPresenter));
            _instance.AddBinding(typeof(INotificationPanelPresenter), typeof(NotificationPanelPresenter));
            _instance.AddBinding(typeof(ICalendarPresenter), typeof(CalendarPresenter));
            _instance.AddBinding(typeof(IDebugModePresenter), typeof(DebugModePresenterStandard));
            _instance.AddBinding(typeof(IServerSyncPresenter), typeof(ServerSyncPresenterStandard));
            _instance.AddBinding(typeof(IConnectorGraphPresenter), typeof(ConnectorGraphPresenter));
            // The enter value validator is bound here among the presenters. The field value
            // validator is bound separately further down.
            _instance.AddBinding(typeof(IEnterValueValidator), typeof(EnterValueValidator));
            _instance.AddBinding(typeof(IForgotPasswordPresenter), typeof(ForgotPasswordPresenter));
            // This binding must precede the Get on the next line. It chooses the DAO type that
            // ICustomInstanceDao is also bound to below.
            _instance.AddBinding(typeof(ICustomInstanceDynParamsDao), typeof(CustomInstanceDaoSeparateTables));
            // Resolved immediately so that the DAO object can be bound under ICustomInstanceDao
            // too, making both interfaces lead to one object.
            var customInstanceDao = _instance.Get<ICustomInstanceDynParamsDao>();
            _instance.AddBinding(typeof(ICustomInstanceDao), customInstanceDao);// полностью совместимый с ICustomInstanceDynParamsDao (или IDynCustomInstanceDao)
            _instance.AddBinding(typeof(ICustomFieldDao), typeof(CustomFieldDaoSqLiteNet));
            // The field DAO, model, writer and controller are type bindings. The model type here
            // is chosen separately from the instance DAO type resolved above.
            _instance.AddBinding(typeof(ICustomFieldModel), typeof(CustomFieldModelStandardSeparateTables));
            _instance.AddBinding(typeof(ICustomFieldWriter), typeof(CustomFieldWriterStandard));
            _instance.AddBinding(typeof(ICustomFieldController), typeof(CustomFieldControllerStandard));
            _instance.AddBinding(typeof(IFieldValueValidator), typeof(FieldValueValidator));
            _instance.AddBinding(typeof(ICacheLogic), typeof(CacheLogic));
            _instance.AddBinding(typeof(IMetaInfoDao), typeof(MetaInfoDaoSqLiteNet));
            _instance.AddBinding(typeof(IMetaInfoModel), typeof(MetaInfoModelStandard));
            _instance.AddBinding(typeof(ICustomObjectDao), typeof(CustomObjectDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomObjectModel), typeof(CustomObjectModelStandard));
            _instance.AddBinding(typeof(ICustomObjectWriter), typeof(CustomObjectWriterStandard));
            _instance.AddBinding(typeof(ICustomObjectController), typeof(CustomObjectControllerStandard));
            // The instance update DAO, model, controller and condition factory are type bindings.
            // The controller bound here is not resolved until much further down, where it gets two
            // more interfaces.
            _instance.AddBinding(typeof(ICustomInstancesUpdateDao), typeof(CustomInstancesUpdateDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomInstanceModel), typeof(CustomInstanceModelStandard));
            _instance.AddBinding(typeof(ICustomInstanceController), typeof(CustomInstanceControllerStandard));
            _instance.AddBinding(typeof(ICustomInstanceConditionFactory), typeof(CustomInstanceConditionFactoryStandard));
            // Privileges use two DAO interfaces, one for privileges and one for privilege hashes,
            // each bound to its own type.
            _instance.AddBinding(typeof(ICustomPrivilegeModel), typeof(CustomPrivilegeModelStandard));
            _instance.AddBinding(typeof(ICustomPrivilegeDao), typeof(CustomPrivilegeDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomPrivilegeHashDao), typeof(CustomPrivilegeHashDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomPrivilegeController), typeof(CustomPrivilegeControllerStandard));
            // From here to the translations, most of the custom configuration groups follow the
            // same DAO, model, writer, controller pattern. Each is bound by type, with no Get
            // calls in between.
            _instance.AddBinding(typeof(ICustomPermissionDao), typeof(CustomPermissionDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomPermissionModel), typeof(CustomPermissionModelStandard));
            _instance.AddBinding(typeof(ICustomPermissionWriter), typeof(CustomPermissionWriterStandard));
            _instance.AddBinding(typeof(ICustomPermissionController), typeof(CustomPermissionControllerStandard));
            _instance.AddBinding(typeof(ICustomFormDao), typeof(CustomFormDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomFormModel), typeof(CustomFormModelStandard));
            _instance.AddBinding(typeof(ICustomFormWriter), typeof(CustomFormWriterStandard));
            _instance.AddBinding(typeof(ICustomFormController), typeof(CustomFormControllerStandard));
            _instance.AddBinding(typeof(ICustomViewDao), typeof(CustomViewDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomViewModel), typeof(CustomViewModelStandard));
            _instance.AddBinding(typeof(ICustomViewWriter), typeof(CustomViewWriterStandard));
            _instance.AddBinding(typeof(ICustomViewController), typeof(CustomViewControllerStandard));
            _instance.AddBinding(typeof(ICustomInstanceViewDao), typeof(CustomInstanceViewDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomInstanceViewModel), typeof(CustomInstanceViewModelStandard));
            _instance.AddBinding(typeof(ICustomInstanceViewController), typeof(CustomInstanceViewControllerStandard));
            _instance.AddBinding(typeof(ICustomLayoutDao), typeof(CustomLayoutDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomLayoutModel), typeof(CustomLayoutModelStandard));
            _instance.AddBinding(typeof(ICustomLayoutWriter), typeof(CustomLayoutWriterStandard));
            _instance.AddBinding(typeof(ICustomLayoutController), typeof(CustomLayoutControllerStandard));
            _instance.AddBinding(typeof(ICustomActionDao), typeof(CustomActionDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomActionModel), typeof(CustomActionModelStandard));
            _instance.AddBinding(typeof(ICustomActionWriter), typeof(CustomActionWriterStandard));
            _instance.AddBinding(typeof(ICustomActionController), typeof(CustomActionControllerStandard));
            _instance.AddBinding(typeof(ICustomUiRuleDao), typeof(CustomUiRuleDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomUiRuleModel), typeof(CustomUiRuleModelStandard));
            _instance.AddBinding(typeof(ICustomUIRuleWriter), typeof(CustomUIRuleWriterStandard));
            _instance.AddBinding(typeof(ICustomUiRuleController), typeof(CustomUiRuleControllerStandard));
            // Instance notifications, presavers, appearances, map views, quick caches, reference
            // views, field audits, filters, geo objects and CoReports are all type bindings. Their
            // order among themselves is not relied on by any Get in Build.
            _instance.AddBinding(typeof(ICustomInstanceNotificationDao), typeof(CustomInstanceNotificationDaoStandard));
            _instance.AddBinding(typeof(ICustomInstanceNotificationModel), typeof(CustomInstanceNotificationModelStandard));
            _instance.AddBinding(typeof(ICustomInstanceNotificationController), typeof(CustomInstanceNotificationControllerStandard));
            _instance.AddBinding(typeof(IPresaveInstanceDao), typeof(PresaveInstanceDaoStandard));
            _instance.AddBinding(typeof(IPresaveInstanceResource), typeof(PresaveInstanceResourceStandard));
            _instance.AddBinding(typeof(ICustomAppearanceDao), typeof(CustomAppearanceDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomAppearanceModel), typeof(CustomAppearanceModelStandard));
            _instance.AddBinding(typeof(ICustomAppearanceWriter), typeof(CustomAppearanceWriterStandard));
            _instance.AddBinding(typeof(ICustomAppearanceController), typeof(CustomAppearanceControllerStandard));
            _instance.AddBinding(typeof(ICustomInstanceMapViewDao), typeof(CustomInstanceMapViewDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomInstanceMapViewModel), typeof(CustomInstanceMapViewModelStandard));
            _instance.AddBinding(typeof(ICustomInstanceMapViewController), typeof(CustomInstanceMapViewControllerStandard));
            _instance.AddBinding(typeof(ICustomInstanceQuickCacheDao), typeof(CustomInstanceQuickCacheDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomInstanceQuickCacheResource), typeof(CustomInstanceQuickCacheResourceStandard));
            _instance.AddBinding(typeof(ICustomInstanceReferenceViewDao), typeof(CustomInstanceReferenceViewDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomInstanceReferenceViewResource), typeof(CustomInstanceReferenceViewResourceStandard));
            _instance.AddBinding(typeof(ICustomFieldAuditDao), typeof(CustomFieldAuditDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomFieldAuditModel), typeof(CustomFieldAuditModelStandard));
            _instance.AddBinding(typeof(ICustomFieldAuditController), typeof(CustomFieldAuditControllerStandard));
            _instance.AddBinding(typeof(ICustomFilterDao), typeof(CustomFilterDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomFilterModel), typeof(CustomFilterModelStandard));
            _instance.AddBinding(typeof(ICustomFilterWriter), typeof(CustomFilterWriterStandard));
            _instance.AddBinding(typeof(ICustomFilterController), typeof(CustomFilterControllerStandard));
            _instance.AddBinding(typeof(IGeoObjectsDao), typeof(GeoObjectsDaoSQLiteNet));
            _instance.AddBinding(typeof(IGeoJsonsModel), typeof(GeoJsonsModelStandard));
            _instance.AddBinding(typeof(IGeoJsonController), typeof(GeoJsonControllerStandard));
            _instance.AddBinding(typeof(ICoReportDao), typeof(CoReportDaoStandard));
            _instance.AddBinding(typeof(ICoReportModel), typeof(CoReportModelStandard));
            _instance.AddBinding(typeof(ICoReportController), typeof(CoReportControllerStandard));
            _instance.AddBinding(typeof(ICustomTranslationDao), typeof(CustomTranslationDaoSqLiteNet));
            _instance.AddBinding(typeof(ICustomTranslationModel), typeof(CustomTranslationModelStandard));
            _instance.AddBinding(typeof(ICustomTranslationWriter), typeof(CustomTranslationWriterStandard));
            _instance.AddBinding(typeof(ICustomTranslationController), typeof(CustomTranslationControllerStandard));
            // The global scripts config is the last interface bound to the settings object. The
            // DAO and resource that follow are type bindings.
            _instance.AddBinding(typeof(IGlobalScriptsConfig), settings);
            _instance.AddBinding(typeof(IGlobalScriptsDao), typeof(GlobalScriptsDaoSqLiteNet));
            _instance.AddBinding(typeof(IGlobalScriptsResource), typeof(GlobalScriptsResourceStandard));
            _instance.AddBinding(typeof(ICustomUSchedulerController), typeof(CustomUSchedulerControllerStandard));
            // Resolved only after the custom instance DAO, model and the other custom bindings are
            // in place. This matters if resolving the controller needs any of them, because moving
            // this call earlier would run Get before they are bound.
            var submittedCustomInstancesController = _instance.Get<ICustomInstanceController>();
            // ISubmittedCustomInstancesManager and ICustomInstanceControllerCrUDExt are both bound
            // to the controller object just resolved. Together with ICustomInstanceController, all
            // three names lead to that one object.
            _instance.AddBinding(typeof(ISubmittedCustomInstancesManager), submittedCustomInstancesController);
            _instance.AddBinding(typeof(ICustomInstanceControllerCrUDExt), submittedCustomInstancesController);
            // The map view cache controller and the JS environment builder, converter and prepare
            // helper are bound here. All of this happens before ConstructJsEnvironmentBuilder runs
            // at the end of Build.
            _instance.AddBinding(typeof(IMapViewCacheController), typeof(MapViewCacheControllerStandard));
            _instance.AddBinding(typeof(IJsEnvironmentBuilder), typeof(JsEnvironmentBuilderStandard));
            _instance.AddBinding(typeof(IJsConverter), typeof(JsConverterStandard));
            _instance.AddBinding(typeof(IPrepareJsHelper), typeof(PrepareJsHelper));
            // The application state DAOs for custom views and the calendar are bound before the
            // resource that sits on top of them. All three are type bindings.
            _instance.AddBinding(typeof(IApplicationStateCustomViewDao), typeof(ApplicationStateCustomViewDaoSqLiteNet));
            _instance.AddBinding(typeof(IApplicationStateCalendarDao), typeof(ApplicationStateCalendarDaoSqLiteNet));
            _instance.AddBinding(typeof(IApplicationStateResource), typeof(ApplicationStateResourceStandard));
            // The GeoJson business logic, element factory and the associate, remove, move, line
            // break and merge operations are each bound to their own Standard type.
            _instance.AddBinding(typeof(IGeoJsonBusinessLogic), typeof(GeoJsonBusinessLogicStandard));
            _instance.AddBinding(typeof(IGeoElementFactory), typeof(GeoElementFactory));
            _instance.AddBinding(typeof(IAssociateOperation), typeof(AssociateOperationStandard));
            _instance.AddBinding(typeof(IRemoveAssociationOperation), typeof(RemoveAssociationOperationStandard));
            _instance.AddBinding(typeof(IRemoveFromMapOperation), typeof(RemoveFromMapOperationStandard));
            _instance.AddBinding(typeof(IMoveOperation), typeof(MoveOperationStandard));
            _instance.AddBinding(typeof(ILineBreakOperation), typeof(LineBreakOperationStandard));
            _instance.AddBinding(typeof(IMergeOperation), typeof(MergeOperationStandard));
            // The last type bindings are the JS permissions logic builder, the instance views
            // logic and the action execution logic factory. After them Build adds no more
            // bindings.
            _instance.AddBinding(typeof(IJsPermissionsLogicBuilder), typeof(JsPermissionsLogicBuilderStandard));
            _instance.AddBinding(typeof(IInstanceViewsLogic), typeof(InstanceViewsLogicStandard));
            _instance.AddBinding(typeof(IActionExecutionLogicFactory), typeof(ActionExecutionLogicFactoryStandard));
            // Placed after every binding because it resolves both ISettings and IDbConfig. The
            // connection is updated with the settings host before the container is handed back.
            UpdateDbConnection();

            // Runs as the last step before returning, after the database connection update, with
            // every binding above already registered.
            _instance.ConstructJsEnvironmentBuilder();

            // Returns the same container the constructor created, which now holds all the bindings
            // and the object bindings made along the way.
            return _instance;
        }

        /// <summary>
        /// Resolves ISettings again instead of receiving the local from Build, then gives its Host
        /// to the object bound as IDbConfig. Because IDbConfig was bound to the resolved database
        /// manager, the update reaches that manager. Both bindings must already exist, which is why
        /// Build calls this method only after the last AddBinding.
        /// </summary>
        private void UpdateDbConnection()
        {
            var settings = _instance.Get<ISettings>();
            // Host is read once, at the moment of this call. The method is private and Build calls
            // it only once, so this class does not reapply a Host value that changes later.
            _instance.Get<IDbConfig>().UpdateDbConnection(settings.Host);
        }
    }
}
