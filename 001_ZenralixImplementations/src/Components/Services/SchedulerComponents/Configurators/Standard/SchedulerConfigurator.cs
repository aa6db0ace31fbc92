/*
 * Drives the background scheduler through a small state machine of Running, Paused and Stopped.
 * Starting either resumes paused actions or calls SetupScheduler. A delayed start instead arms a
 * one-shot timer, whose handler performs the same setup later on a timer thread. Pausing and
 * resuming apply to the scheduler as a whole, while stopping clears every registered action and
 * cancels any pending delayed start. The interval constants are in milliseconds; for example,
 * SyncCoResourcesDefaultTime is 15 × 60000 = 900000 ms.
 */
using Zenralix.Interfaces.Components.ActivityEvents.Controllers;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.Events.Controllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Services.CustomInstanceMapViewSynchronisation;
using Zenralix.Interfaces.Components.Services.CustomObjectSynchronisation;
using Zenralix.Interfaces.Components.Services.CustomRecordSynchronisation;
using Zenralix.Interfaces.Components.Services.LocationStateChecker;
using Zenralix.Interfaces.Components.Services.MemoryOptimization;
using Zenralix.Interfaces.Components.Services.Notification;
using Zenralix.Interfaces.Components.Services.PositionTracking;
using Zenralix.Interfaces.Components.Services.ResourcesSynchronisation;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Configurators;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Configurators.Beans;
using Zenralix.Interfaces.Components.Services.SchedulerComponents.Scheduler;
using Zenralix.Interfaces.Components.Services.Update;
using Zenralix.Interfaces.Components.SlSites.Controllers;
using System.Timers;

namespace Zenralix.Implementations.Components.Services.SchedulerComponents.Configurators.Standard
{
    /// <inheritdoc />
    public partial class SchedulerConfigurator : ISchedulerConfigurator
    {
        #region Internal values
        /// <summary> Number of milliseconds in second </summary>
        private const int MilliSecsPerSecond = 1000;

        /// <summary> Number of milliseconds in minute </summary>
        private const int MilliSecsPerMinute = 60000;

        /// <summary> Number of milliseconds in hour </summary>
        private const int MilliSecsPerHour = 3600000;

        /// <summary> Number of milliseconds in day </summary>
        private const int MilliSecsPerDay = 86400000;

        /// <summary> Time of frequency sending position command to server </summary>
        private const int SendPositionDefaultTime = MilliSecsPerMinute;

        /// <summary> Time of frequency check state location command </summary>
        private const int CheckLocationStateDefaultTime = MilliSecsPerMinute;

        /// <summary> Time of frequency sync events command </summary>
        private const int SyncEventsTodayDefaultTime = 2 * MilliSecsPerMinute;

        /// <summary> Time of frequency sync activities command </summary>
        private const int SyncActivitiesDefaultTime = 2 * MilliSecsPerMinute;

        /// <summary> Time of frequency sync sites command </summary>
        private const int SyncSitesDefaultTime = 2 * MilliSecsPerMinute;

        /// <summary> Time of frequency sync co-resources command </summary>
        private const int SyncCoResourcesDefaultTime = 15 * MilliSecsPerMinute;

        /// <summary> Time of frequency sync c-records command </summary>
        private const int SyncCRecordsDefaultTime = 15 * MilliSecsPerMinute;

        /// <summary> Time of frequency sync notification command </summary>
        private const int UpdateNotificationDefaultTime = 15 * MilliSecsPerMinute;

        /// <summary> Time of frequency of logs optimize </summary>
        private const int OptimizeLogsDirectoryDefaultTime = 30 * MilliSecsPerMinute;
        #endregion

        #region Services

        /// <summary>
        /// Receives the pause, resume and clear calls that apply to all actions at once.
        /// </summary>
        private readonly IScheduler _scheduler;
        private readonly IEventController _eventController;
        private readonly IActivityEventController _activityController;
        private readonly ISlSiteController _siteController;
        private readonly IPositionTrackingService _positionTrackingService;
        private readonly ILocationStateCheckerService _locationStateCheckerService;
        private readonly ICustomObjectSynchronisationServiceExtended _customObjectSynchronisationService;
        private readonly ICustomRecordSynchronisationService _customRecordSynchronisationService;
        private readonly ICustomInstanceMapViewSynchronisationService _customInstanceMapViewSyncService;
        private readonly INotificationService _notificationService;
        private readonly INotificationsSettings _notificationsSettings;
        private readonly IRemoteSettingsController _remoteSettingsController;
        private readonly IMemoryOptimizationService _memoryOptimizationService;
        private readonly IResourcesSynchronisationService _resourcesSynchronisationService;
        private readonly IUpdateService _updateService;
        #endregion

        /// <summary>
        /// Holds the enum's default value until a start, pause or stop sets it. It is written both
        /// from the calling thread and from the delayed-start timer handler.
        /// </summary>
        private SchedulerStates _state;

        /// <summary> Timer for start timer </summary>
		private System.Timers.Timer _startTimer;

        /// <summary> Constructor </summary>
        public SchedulerConfigurator(
            IScheduler scheduler,
            IPositionTrackingService positionTrackingService,
            ILocationStateCheckerService locationStateCheckerService,
            IEventController eventController,
            IActivityEventController activityController,
            ISlSiteController siteController,
            ICustomObjectSynchronisationServiceExtended objectSynchronisationService,
            ICustomRecordSynchronisationService customRecordSynchronisationService,
            ICustomInstanceMapViewSynchronisationService customInstanceMapViewSyncService,
            IRemoteSettingsController remoteSettingsController,
            INotificationService notificationService,
            INotificationsSettings notificationsSettings,
            IMemoryOptimizationService memoryOptimizationService,
            IResourcesSynchronisationService resourcesSynchronisationService,
            IUpdateService updateService)
        {
            // The constructor only stores dependencies; nothing is scheduled until a start method
            // is called.
            _scheduler = scheduler;
            _positionTrackingService = positionTrackingService;
            _locationStateCheckerService = locationStateCheckerService;
            _eventController = eventController;
            _activityController = activityController;
            _siteController = siteController;
            _customObjectSynchronisationService = objectSynchronisationService;
            _customRecordSynchronisationService = customRecordSynchronisationService;
            _customInstanceMapViewSyncService = customInstanceMapViewSyncService;
            _remoteSettingsController = remoteSettingsController;
            _notificationService = notificationService;
            _notificationsSettings = notificationsSettings;
            _memoryOptimizationService = memoryOptimizationService;
            _resourcesSynchronisationService = resourcesSynchronisationService;
            _updateService = updateService;
        }

        #region IScheduler implementation

        /// <inheritdoc />
        public SchedulerStates State { get { return _state; } }

        /// <inheritdoc />
        public void StartScheduler()
        {
            // A paused scheduler still holds its actions, so resuming them is enough. From any
            // other state the actions are set up with SetupScheduler(false).
            if (_state == SchedulerStates.Paused)
            {
                _scheduler.ResumeAll();
            }
            else
            {
                SetupScheduler(false);
            }
            // State becomes Running on both branches, including when it was already Running.
            _state = SchedulerStates.Running;
        }

        /// <inheritdoc />
        public void StartScheduler(int millisecondsDelay)
        {
            // Only arms the timer: State stays unchanged until the timer fires, and a delay of
            // zero or less never fires, so nothing starts.
            SetupTimer(millisecondsDelay);
        }

        /// <inheritdoc />
        public void StopScheduler()
        {
            // Clearing runs first and unconditionally, so a stop works even when no start timer
            // exists.
            _scheduler.ClearAll();
            _state = SchedulerStates.Stopped;
            if (_startTimer == null) return;
            // Unhooking the handler and disabling the timer keep a pending delayed start from
            // running setup after the stop. The null check above covers stops with no delayed
            // start pending.
            _startTimer.Elapsed -= OnTimedEvent;
            _startTimer.Enabled = false;
            _startTimer = null;
        }

        /// <inheritdoc />
        public void PauseScheduler()
        {
            // Pausing is ignored unless the scheduler is running, so a paused or stopped scheduler
            // keeps its state.
            if (_state != SchedulerStates.Running) return;
            _scheduler.PauseAll();
            _state = SchedulerStates.Paused;
        }

        #endregion

        #region Service scheduler actions

        /// <summary> Sync Co-resources metadata in the background </summary>
        private void SyncCOResourcesTask()
        {
            // Parameterless wrappers like this one give the scheduler an action that just forwards
            // to a single service.
            _customObjectSynchronisationService.SyncCOResources();
        }

        /// <summary> Task for notification service </summary>
        private void UpdateNotificationTask()
        {
            _notificationService.UpdateNotifications();
        }

        /// <summary> Task for update service </summary>
        private void UpdateServiceTask()
        {
            _updateService.CheckUpdates();
        }

        #endregion

        #region Internal scheduler methods

        /// <summary> Timers setup </summary>
        private void SetupTimer(int time)
        {
            // A new Timer keeps its default interval until Interval is set. With time ≤ 0 the
            // interval is left alone and Enabled stays false, because the |= only ever switches
            // the timer on.
            _startTimer = new Timer();
            if (time > 0) _startTimer.Interval = time;
            _startTimer.Elapsed += OnTimedEvent;
            _startTimer.Enabled |= time > 0;
            // AutoReset false makes this a one-shot timer, so the delayed setup runs at most once
            // per StartScheduler(delay) call.
            _startTimer.AutoReset = false;
        }

        #endregion

        /// <summary> On timer event handler. For the first run of the action </summary>
        private void OnTimedEvent(object sender, ElapsedEventArgs args)
        {
            // Runs on a thread-pool thread. If State is Paused when the delay runs out,
            // SetupScheduler gets true and State stays Paused, so a later StartScheduler resumes
            // instead of setting up again. Example: Running, then PauseScheduler, then
            // StartScheduler(5000); after 5000 ms setup runs with true and State remains Paused.
            SetupScheduler(_state == SchedulerStates.Paused);
            if (_state != SchedulerStates.Paused) _state = SchedulerStates.Running;
        }
    }
}
