using Streamline.Infrastructure.Services;
using Zenralix.Implementations.Components.ApplicationStateResources.Standard;
using Zenralix.Implementations.Components.ApplicationStateResources.Standard.Model.Dao;
using Zenralix.Implementations.Components.Services.LocationStateChecker.Standard;
using Zenralix.Implementations.Components.Services.Notification.Standard;
using Zenralix.Implementations.Components.Services.PositionTracking.Standard;
using Zenralix.Implementations.Components.Services.SchedulerComponents.Configurators.Standard;
using Zenralix.Implementations.Components.Services.SchedulerComponents.Scheduler.Standard;
using Zenralix.Implementations.Components.Services.Update.Standard;
using Zenralix.Implementations.Components.VersionProviders.Standard;
using Zenralix.Implementations.Presenters.CalendarPresenters.Standard;
using Zenralix.Implementations.Presenters.ConnectorGraph.Standard;
using Zenralix.Implementations.Presenters.CustomObjectsList.Standard;
using Zenralix.Implementations.Presenters.MoreMenu.Standard;
using Zenralix.Implementations.Presenters.NotificationPanel.Standard;
using Zenralix.Implementations.Presenters.ServerSync.Standard;
using Zenralix.Implementations.Presenters.SpinnerItems.Standard;
using Zenralix.Implementations.Presenters.TabBar.Standard;
using Zenralix.Implementations.Presenters.TXPresenters;
using Zenralix.Implementations.Presenters.UserInfo.Standard;
using Zenralix.Interfaces.Components.ApplicationStateResources;
using Zenralix.Interfaces.Components.ApplicationStateResources.Dao;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Services.LocationStateChecker;
using Zenralix.Interfaces.Components.Services.MemoryOptimization;
using Zenralix.Interfaces.Components.Services.Notification;
using Zenralix.Interfaces.Components.Services.PositionTracking;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Configurators;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Scheduler;
using Zenralix.Interfaces.Components.Services.Update;
using Zenralix.Interfaces.Components.VersionProviders;
using Zenralix.Interfaces.DependencyInjection;
using Zenralix.Interfaces.Presenters.CalendarPresenters;
using Zenralix.Interfaces.Presenters.ConnectorGraph;
using Zenralix.Interfaces.Presenters.CustomObjectsList;
using Zenralix.Interfaces.Presenters.MoreMenu;
using Zenralix.Interfaces.Presenters.NotificationPanel;
using Zenralix.Interfaces.Presenters.SpinnerItems;
using Zenralix.Interfaces.Presenters.TabBar;
using Zenralix.Interfaces.Presenters.TXPresenters;
using Zenralix.Interfaces.Presenters.UserInfo;

namespace Streamline.Tests.Support;

internal sealed partial class AppHost
{
    /// <summary>
    /// The app-wide part of StreamlineBuilder.Build, in its order: the settings interfaces these
    /// presenters read, the memory optimization, position, location-state, notification and
    /// update services, the scheduler and its configurator, then the TX manager, tab bar, more
    /// menu, objects list, server sync, view switcher, user info, notifications panel, calendar
    /// and connector graph presenters, and the application state they keep. The settings and JS
    /// action presenters come with the maps part.
    /// </summary>
    private static void BindAppPresenters(IDependencyInjection instance, ISettings settings)
    {
        instance.AddBinding(typeof(ITabBarSettings), settings);
        instance.AddBinding(typeof(IPositionTrackingSettings), settings);
        instance.AddBinding(typeof(IUpdateServiceSettings), settings);
        instance.AddBinding(typeof(IMemoryOptimizationService), typeof(MemoryOptimizationService));

        instance.AddBinding(typeof(IPositionTrackingService), typeof(PositionTrackingServiceStandard));
        instance.AddBinding(typeof(ILocationStateCheckerService), typeof(LocationStateCheckerServiceStandard));
        instance.AddBinding(typeof(INotificationService), typeof(NotificationService));
        instance.AddBinding(typeof(IVersionProvider), typeof(VersionProvider));
        instance.AddBinding(typeof(IUpdateService), typeof(UpdateService));
        instance.AddBinding(typeof(IScheduler), typeof(SchedulerStandard));
        instance.AddBinding(typeof(ISchedulerConfigurator), typeof(SchedulerConfigurator));

        instance.AddBinding(typeof(ITXManagerPresenter), typeof(TXManagerPresenter));
        instance.AddBinding(typeof(ITabBarPresenter), typeof(TabBarPresenter));
        instance.AddBinding(typeof(IMoreMenuPresenter), typeof(MoreMenuPresenter));
        instance.AddBinding(typeof(ICustomObjectsListPresenter), typeof(CustomObjectsListPresenter));
        instance.AddBinding(typeof(IServerSyncOperation), typeof(ServerSyncOperation));
        instance.AddBinding(typeof(ISpinnerItemPresenter), typeof(SpinnerItemPresenter));
        instance.AddBinding(typeof(IUserInfoPresenter), typeof(UserInfoPresenterStandard));
        instance.AddBinding(typeof(INotificationPanelPresenter), typeof(NotificationPanelPresenter));
        instance.AddBinding(typeof(ICalendarPresenter), typeof(CalendarPresenter));
        instance.AddBinding(typeof(IConnectorGraphPresenter), typeof(ConnectorGraphPresenter));
        instance.AddBinding(typeof(IApplicationStateCustomViewDao), typeof(ApplicationStateCustomViewDaoSqLiteNet));
        instance.AddBinding(typeof(IApplicationStateCalendarDao), typeof(ApplicationStateCalendarDaoSqLiteNet));
        instance.AddBinding(typeof(IApplicationStateResource), typeof(ApplicationStateResourceStandard));
    }
}
