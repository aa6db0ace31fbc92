using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Zenralix.Implementations.Presenters.CustomViews.Standard.Beans;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Filters.Controllers;
using Zenralix.Interfaces.Components.Custom.Filters.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceNotifications.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Factories;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Layouts.Controllers;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.Utils.Helpers;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Services.FilterCalculation;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Workers.PeriodicSync;
using Zenralix.Interfaces.Presenters.Common.JsWrappers;
using Zenralix.Interfaces.Presenters.Common.NullActions;
using Zenralix.Interfaces.Presenters.CustomViewActions;
using Zenralix.Interfaces.Presenters.CustomViews;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.PresenterItems;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.EventsArgs;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;
using Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans;
using Zenralix.Interfaces.Components.JsEnvironments.Helpers;
using Zenralix.Interfaces.Components.JsEnvironments.Wrappers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Dao;
using Zenralix.Interfaces.Components.BusinessLogics.Cache;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Fields.Helpers;

namespace Zenralix.Implementations.Presenters.CustomViews.Standard
{
    /// <summary>
    /// Subclasses change behaviour by overriding the virtual hooks (GetInstanceView,
    /// GetInstancesIds, FillLayoutWithData, IsSuitAdditionalFilter,
    /// SyncNextCustomViewInstancesSync, SyncCustomViewWithoutUpdateSync, BuildAndUpdateTitle,
    /// HasPermissionForUpdate, OnQuickSearchTimerElapsed) and by setting the protected context
    /// fields, such as the parent ids, before a build starts.
    /// </summary>
    public class CustomViewPresenterStandard : ICustomViewPresenter
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomViewPresenterStandard>();

        /// <summary>
        /// Sentinel for an absent id. GetLayout throws when given it, GetFilter returns null for
        /// it, and the field lookups use it when a view has no layout, filter or object.
        /// </summary>
        protected const int NullId = -1;
        /// <summary>
        /// Used with CultureInfo.InvariantCulture to show Date fields, so the text does not change
        /// with the device culture; fields flagged IsOnlyDate use the shorter DateFormat.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        private const string DateFormat = "yyyy-MM-dd";
        /// <summary>
        /// Milliseconds per second: the retry timer runs at this interval, and the quick-search
        /// delay read from settings in seconds is multiplied by it.
        /// </summary>
        private const int OneSecond = 1000;
        /// <summary>
        /// After a failed build, BuildViewData re-arms the retry timer only while online and while
        /// fewer than this many retries have run, so a view gets at most five retries before its
        /// error is shown.
        /// </summary>
        private const int MaxReloadTryCount = 5;

        /// <summary>
        /// Width of the grid in columns. CreateLayoutTemplate shifts and clips cells so that column
        /// + width never goes past it, and drops cells that have no width left.
        /// </summary>
        private const int MaxColumnCount = 5;

        /// <summary>
        /// These four aliases are mapped to dedicated icon types by GetActionType(string); any
        /// other alias gets the Other type.
        /// </summary>
        private const string AliasForCustomCreateAction = "sysdef_new";
        private const string AliasForCustomUpdateAction = "sysdef_update";
        private const string AliasForCustomDeleteAction = "sysdef_delete";
        private const string AliasForCustomAttachmentsAction = "sysdef_attachments";

        /// <summary>
        /// Shown by GetViewGroups for a group whose name is null or empty.
        /// </summary>
        private const string NoGroupName = "No group";

        /// <summary>
        /// Sections are found by comparing their Name with these localized strings, so every
        /// section has to be created through NewSection with one of them; the not-synchronized one
        /// gets Order 0 and is always listed first.
        /// </summary>
        protected readonly string _notSynchronizedSectionName;
        protected readonly string _synchronizedSectionName;

        protected int _coId;
        protected int _viewId;
        /// <summary>
        /// Null means no group filter when ids are collected, but SelectGroup(null) empties the
        /// grid without loading. A group with a null id is matched as 0 here and in GetViewGroups.
        /// </summary>
        protected int? _selectedGroupId;
        /// <summary>Incremented on every invalidation (SelectGroup / RequestToBuildViewDataWithModes).
        /// A build captures this before reading shared state and only commits if it still matches — otherwise it is superseded.</summary>
        private int _buildGeneration;
        /// <summary>
        /// Guards the increment of _buildGeneration and the compare-and-assign in
        /// TryCommitViewSections, so a commit cannot slip in between an invalidation and its check.
        /// </summary>
        private readonly object _buildGate = new object();
        /// <summary>
        /// Number of rows to load again when the same view is rebuilt, so rows the user scrolled in
        /// are not lost. For example, with 40 rows shown and a RecordsLimit of 15, the rebuild
        /// loads up to 40 rows. It is cleared after a successful commit.
        /// </summary>
        protected int _restoreRowsTarget;
        /// <summary>
        /// The related-view lookup in GetCurrentInstanceView is used only when _parentCoId,
        /// _parentCiId and _parentFieldId are all non-zero. RequestToBuildViewData sets them to 0.
        /// </summary>
        protected int _parentCiId;
        protected int _parentCoId;
        protected int _parentFieldId;
        /// <summary>
        /// Instance whose cell was tapped last; 0 means none. SendLastEditedRowIfNeed sends this
        /// record, OnFieldValueChangeEvent finds its row, and OnSendCompleteEvent clears it once
        /// its send completes.
        /// </summary>
        private int _editableCiId;
        private string _conditions;
        /// <summary>
        /// Quick-search text, and part of the key for the stored instance view. Null and empty both
        /// mean no search. ResetQuickSearchSettings sets it to empty, and OnSymbolTyped sets it to
        /// null for text that is too short.
        /// </summary>
        protected string _query;
        /// <summary>
        /// Options from the last request. BuildViewData reads "embedded_to" from them for map v2
        /// views. A null argument is replaced by an empty dictionary, so lookups never meet null.
        /// </summary>
        private IDictionary<string, object> _options = new Dictionary<string, object>();
        protected CustomActionViewMode _actionViewMode;
        /// <summary>
        /// Checked by HasPermissionByName against the current JS instance. An action with no entry
        /// in this list counts as allowed, so an empty list allows every update.
        /// </summary>
        protected IList<CustomPermission> _permissions = new List<CustomPermission>();
        /// <summary>
        /// When null, ConstructViewActions passes no related field to the actions presenter.
        /// </summary>
        protected RequestParamsHolder _requestParamsHolder;
        private readonly ICustomViewActionsPresenter _viewActionsPresenter;
        protected readonly ICustomViewController _viewController;
        protected readonly ICustomObjectController _objectController;
        private readonly ICustomLayoutController _layoutController;
        protected readonly ICustomInstanceViewController _instanceViewController;
        protected readonly ICustomInstanceController _instanceController;
        private readonly ISubmittedCustomInstancesManager _submittedManager;
        private readonly ICustomActionController _actionController;
        protected readonly IPresaveInstanceResource _presaveInstanceResource;
        private readonly ICustomInstanceNotificationController _notificationController;
        protected readonly ICustomPermissionController _permissionController;
        private readonly ICustomAppearanceController _appearanceController;
        protected readonly ICustomFilterController _filterController;
        private readonly IPeriodicSyncWorker _periodicSyncWorker;
        protected readonly IFilterCalculationService _filterCalculationService;

        protected readonly IL10NProvider _l10NProvider;

        private readonly IServerTimeProviderReadOnly _serverTimeProvider;
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private readonly IRemoteSettingsController _remoteSettingsController;
        private readonly ISearchBehaviourSettings _searchBehaviourSettings;

        private readonly ICustomViewEnterValueOperation _enterValueOperation;
        private readonly ICustomViewSendOperation _sendOperation;

        protected readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
        protected IJsEnvironment _js;
        private readonly IJsUiActionsPresenter _jsUiActionsPresenter;
        private readonly IJsBgActionsPresenter _jsBgActionsPresenter;

        protected readonly ICustomInstanceConditionFactory _instanceConditionFactory;

        private readonly IPrepareJsHelper _prepareJsHelper;
        protected readonly ICacheLogic _fieldsCache;
        /// <summary>
        /// Asks the connection checker on every read, so the result can change in the middle of a
        /// build.
        /// </summary>
        protected bool IsOffline => _internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.Offline;

        /// <summary>
        /// Page size for server syncs and for the number of new rows a build adds. It falls back to
        /// 15 when the controller or its settings are null.
        /// </summary>
        protected int RecordsLimit => _remoteSettingsController?.GetRemoteSettings()?.CoLimitRecordsForSinglePacket ?? 15;

        /// <summary>
        /// One-shot timer. BuildViewData enables it after a failure, and its Elapsed handler starts
        /// another build.
        /// </summary>
        private Timer _reloadTryTimer;

        /// <summary>
        /// Counts retries of the current build. Every new request and every completed build set it
        /// back to 0.
        /// </summary>
        private int _reloadTryCount = 0;

        /// <summary>
        /// True when the engine version is below 2, including when settings cannot be read, because
        /// GetCoEngine then returns 1. Co1 builds the JS environment only when hot buttons or edit
        /// rights need it; other engines build it at the start of every grid build.
        /// </summary>
        private bool IsCo1 => GetCoEngine() < 2F;

        #region Properties

        /// <summary>
        /// Receives the localized plural object name, the last-sync text and whether newer server
        /// data is waiting. It has no default, so it is invoked with ?.
        /// </summary>
        public Action<string, string, bool> UpdateTitle { set; get; }

        /// <summary>
        /// Replaced as a whole only by TryCommitViewSections, but also changed in place by
        /// SelectGroup, RequestToBuildViewDataWithModes, SyncCustomViewWithoutUpdateSync,
        /// CheckNotSyncSection and OnSendCompleteEvent.
        /// </summary>
        public IList<GridViewSection> ViewSections { get; protected set; }

        /// <summary>
        /// Every UI delegate starts as a do-nothing stub, so the presenter calls them without null
        /// checks even before a screen attaches its handlers.
        /// </summary>
        public Action ShowSpinner { get; set; } = ActionStub.NullAction;

        public Action ShowLoadSpinner { get; set; } = ActionStub.NullAction;

        public Action HideSpinner { get; set; } = ActionStub.NullAction;

        public Action<string> ShowErrorMessage { get; set; } = ActionStub.NullAction;

        public Action<string, string> ShowMessage { get; set; } = ActionStub.NullAction;

        public Action<string> ShowViewLoadingError { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// OpenForm and OpenMapView default to the private NullAction overloads at the end of this
        /// class, because their parameter lists do not match the shared stubs.
        /// </summary>
        public Action<int, int, int, CustomInstance> OpenForm { get; set; } = NullAction;

        public Action<int, int, string> OpenView { get; set; } = ActionStub.NullAction;

        public Action<int, int> OpenReport { get; set; } = ActionStub.NullAction;

        public Action<int, int, string, string, string, int, FormModes> OpenMapView { get; set; } = NullAction;

        public Action<int, int, int, int, int> OpenMapCo2View { get; set; } = ActionStub.NullAction;

        public Action<int, int> OpenCalendar { get; set; } = ActionStub.NullAction;

        public Action<int, int> OpenCalendarCo2 { get; set; } = ActionStub.NullAction;

        public Action StartSearchSpinner { get; set; } = ActionStub.NullAction;

        public Action StopSearchSpinner { get; set; } = ActionStub.NullAction;

        public Action<string> ShowEmptyTableMessage { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// The bool tells the screen whether the row needs a full redraw; OnFieldValueChangeEvent
        /// sets it only for the field types listed in NeedUpdateRow.
        /// </summary>
        public Action<GridViewRow, bool> UpdateRow { get; set; } = delegate { };

        public Action<GridViewRow> RemoveRow { get; set; } = delegate { };

        /// <summary>
        /// LockRecord runs when the periodic worker starts sending an edited record while no build
        /// is running; UnlockRecord runs when a send for a displayed row completes.
        /// </summary>
        public Action<int, int> LockRecord { get; set; } = ActionStub.NullAction;

        public Action<int, int> UnlockRecord { get; set; } = ActionStub.NullAction;

        /// <summary>
        /// Raised with the current view id whenever ViewSections has new content or has been
        /// emptied.
        /// </summary>
        public event EventHandler<int> DataSetChangedEvent;

        /// <summary>
        /// Raised for every failed build attempt, including attempts that will be retried.
        /// </summary>
        public event EventHandler DataLoadingErrorEvent;

        #endregion

        /// <summary>
        /// Both the periodic worker and the send operation report finished sends to
        /// OnSendCompleteEvent. The quick-search timer created here has no handler until
        /// ResetQuickSearchSettings runs, so RequestToBuildViewData must be called before searching
        /// does anything.
        /// </summary>
        public CustomViewPresenterStandard(
            ICustomViewActionsPresenter viewActionsPresenter,
            ICustomViewController viewController,
            ICustomObjectController objectController,
            ICustomLayoutController layoutController,
            ICustomInstanceViewController instanceViewController,
            ICustomInstanceController instanceController,
            IPresaveInstanceResource snapshotInstanceResource,
            IL10NProvider l10NProvider,
            ICustomPermissionController permissionController,
            ICustomAppearanceController appearanceController,
            ICustomInstanceNotificationController notificationController,
            ICustomActionController actionController,
            ICustomFilterController filterController,
            IPeriodicSyncWorker periodicSyncWorker,
            IFilterCalculationService filterCalculationService,
            IServerTimeProviderReadOnly serverTimeProvider,
            IInternetConnectionChecker internetConnectionChecker,
            IRemoteSettingsController remoteSettingsController,
            ISearchBehaviourSettings searchBehaviourSettings,
            ICustomViewEnterValueOperation enterValueOperation,
            ICustomViewSendOperation sendOperation,
            IJsEnvironmentBuilder jsEnvironmentBuilder,
            IJsUiActionsPresenter jsUiActionsPresenter,
            IJsBgActionsPresenter jsBgActionsPresenter,
            ISubmittedCustomInstancesManager submittedManager,
            ICustomInstanceConditionFactory instanceConditionFactory,
            IPrepareJsHelper prepareJsHelper,
            ICacheLogic fieldsCache)
        {
            _viewActionsPresenter = viewActionsPresenter;
            _objectController = objectController;
            _notificationController = notificationController;
            _viewController = viewController;
            _layoutController = layoutController;
            _instanceViewController = instanceViewController;
            _instanceController = instanceController;
            _submittedManager = submittedManager;
            _instanceConditionFactory = instanceConditionFactory;
            _prepareJsHelper = prepareJsHelper;
            _filterController = filterController;
            _actionController = actionController;
            _permissionController = permissionController;
            _appearanceController = appearanceController;
            _presaveInstanceResource = snapshotInstanceResource;
            _l10NProvider = l10NProvider;
            _periodicSyncWorker = periodicSyncWorker;
            _periodicSyncWorker.SendingEditedOnGridEvent += OnSendInBgEditedRecords;
            _periodicSyncWorker.SendCompleteEvent += OnSendCompleteEvent;
            _filterCalculationService = filterCalculationService;

            _serverTimeProvider = serverTimeProvider;
            _internetConnectionChecker = internetConnectionChecker;
            _remoteSettingsController = remoteSettingsController;
            _searchBehaviourSettings = searchBehaviourSettings;

            _enterValueOperation = enterValueOperation;
            _enterValueOperation.FieldValueChangeEvent += OnFieldValueChangeEvent;

            _sendOperation = sendOperation;
            _sendOperation.SendCompleteEvent += OnSendCompleteEvent;

            _jsEnvironmentBuilder = jsEnvironmentBuilder;
            _jsUiActionsPresenter = jsUiActionsPresenter;
            _jsBgActionsPresenter = jsBgActionsPresenter;
            _fieldsCache = fieldsCache;

            // Looked up once here; the section names cannot change for the lifetime of the
            // presenter, which keeps name matching consistent.
            _notSynchronizedSectionName = _l10NProvider.GetStringFor("not_synchronized_with_server", "Not yet synchronized with server");
            _synchronizedSectionName = l10NProvider.GetStringFor("synchronized_with_server", "Synchronized with server");

            ViewSections = new List<GridViewSection>();

            InitReloadTryTimer(OneSecond);
            InitQuickSearchTimer();
        }

        public bool IsRefreshAvailable => true;

        protected bool _isNetOperationComplete = true;

        /// <summary>
        /// Fills _charsCount on first read with the same rule as ResetQuickSearchSettings: the
        /// user's own setting when the remote settings allow changes, otherwise the remote value. A
        /// configured value of 0 is looked up again on every read.
        /// </summary>
        public string QuickSearchHint
        {
            get
            {
                if (_charsCount == 0)
                {
                    var settings = _remoteSettingsController.GetRemoteSettings();
                    _charsCount = settings.AllowChangeSearchSettings
                        ? _searchBehaviourSettings.NumberCharsPerformSearch
                        : settings.NumberCharsPerformSearch;
                }


                return string.Format(
                    _l10NProvider.GetStringFor("msg_for_initiate_search", "Enter at least {0} characters to initiate search"),
                    _charsCount);
            }
        }

        /// <summary>
        /// GetView and GetLayout may sync from the server while this property is read. Any failure,
        /// including a view without a layout (which throws through NullId), is logged and reported
        /// as not grouped.
        /// </summary>
        public bool IsGroupedView
        {
            get
            {
                try
                {
                    var customView = GetView();

                    var customLayout = GetLayout(customView.Layout?.Id ?? NullId);

                    return customLayout?.IsGrouped ?? false;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message + " " + ex.StackTrace, ex);
                    return false;
                }
            }
        }

        public int? SelectedGroupId => _selectedGroupId;

        /// <summary>
        /// Entry point for opening an object's main view. It resets the edited record and the
        /// parent context, marks the mode as main view, loads permissions (syncing them when none
        /// are stored) and resets the quick-search settings before delegating.
        /// </summary>
        public void RequestToBuildViewData(
            int coId,
            int viewId,
            string conditions,
            IDictionary<string, object> options)
        {
            _editableCiId = 0;
            _parentCoId = 0;
            _parentCiId = 0;
            _parentFieldId = 0;
            _actionViewMode = new CustomActionViewMode { MainView = true };
            _permissions = GetPermissionsBy(coId);
            ResetQuickSearchSettings();
            RequestToBuildViewDataWithModes(coId, viewId, conditions, options);
        }

        /// <summary>
        /// Loads the next page. It returns false without loading while a build is running, or when
        /// the server has newer data than the last local sync, in which case the user is told to
        /// pull down. A pending edit is sent first without waiting.
        /// </summary>
        public bool LoadNextViewInstances()
        {
            SendLastEditedRowIfNeed(false);

            if (!_isNetOperationComplete)
            {
                return false;
            }

            if (IsNeedUpdate())
            {
                ShowViewLoadingError(_l10NProvider.GetStringFor("pull_down_for_changes", "New updates are available\nPlease, pull down to see changes"));
                return false;
            }

            StartInstancesRebuild(ShowLoadSpinner);

            return true;
        }

        /// <summary>
        /// GetInstanceViewSafe may sync the first page from the server. A null group id becomes 0,
        /// which matches the (x.Id ?? 0) test in GetInstances, so that group can be selected like
        /// any other.
        /// </summary>
        public IList<GridViewGroup> GetViewGroups()
        {
            var instanceView = GetInstanceViewSafe();

            var listGroups = instanceView?.ListGroups;

            if (listGroups == null)
            {
                return new List<GridViewGroup>();
            }

            return listGroups.Select(x => new GridViewGroup
            {
                Id = x.Id ?? 0,
                Name = string.IsNullOrEmpty(x.Name) ? NoGroupName : x.Name,
                Count = x.Count
            }).ToList();
        }

        /// <summary>
        /// Choosing the group that is already selected does nothing. Otherwise the generation is
        /// bumped so an in-flight build for the old group cannot commit, and the grid is emptied. A
        /// null group raises the change event with no rows and leaves the busy flag cleared.
        /// </summary>
        public void SelectGroup(int? groupId)
        {
            if (_selectedGroupId == groupId)
            {
                return;
            }

            _selectedGroupId = groupId;
            _restoreRowsTarget = 0;

            InvalidateActiveBuilds();
            ViewSections.Clear();

            if (!groupId.HasValue)
            {
                _isNetOperationComplete = true;
                RaiseDataSetChangedEvent();
                return;
            }

            StartInstancesRebuild(ShowSpinner);
        }

        /// <summary>
        /// While a build runs, this only sends the pending edit without waiting. Otherwise, on a
        /// background task, it sends the edited row and waits for it, syncs the view's first page
        /// and edited instances from the server, then rebuilds including toolbar actions.
        /// </summary>
        public void SyncCustomView(bool showSpinner)
        {
            if (!_isNetOperationComplete)
            {
                SendLastEditedRowIfNeed(false);
                return;
            }

            _isNetOperationComplete = false;

            if (showSpinner)
            {
                ShowSpinner();
            }

            _reloadTryCount = 0;
            Task.Factory.StartNew(() =>
            {
                SendLastEditedRowIfNeed(true);
                SyncCustomViewWithoutUpdateSync();
                BuildViewData();
            });
        }

        /// <summary>
        /// Returns 0 when no instance view is stored. It always uses the main-view lookup, even
        /// when a parent context is set.
        /// </summary>
        public long GetLastSyncTick()
        {
            return _instanceViewController.GetInstanceView(_coId, _viewId, _conditions, _query)?.LastSyncTime ?? 0L;
        }

        /// <summary>
        /// Update search query variable by new search string value.
        /// </summary>
        /// <param name="query">New query from search field</param>
        public void OnSymbolTyped(string query)
        {
            // Stopping first means every keystroke restarts the delay, so a build starts only
            // after typing pauses. With a threshold of 3, "ab" clears the query and does nothing,
            // "abc" builds after the delay, and an empty field rebuilds at once with no query.
            _quickSearchTimer.Stop();

            if (query.Length < _charsCount)
            {
                _query = null;
                StopSearchSpinner?.Invoke();

                if (!string.IsNullOrEmpty(query))
                {
                    return;
                }

                StartSearchSpinner?.Invoke();
                // Calls the timer handler directly so that clearing the field refreshes the grid
                // without waiting for the delay.
                OnQuickSearchTimerElapsed(this, null);
                return;
            }

            _query = query;
            _quickSearchTimer.Start();
            StartSearchSpinner?.Invoke();
        }

        /// <summary>
        /// Handles tap on a grid cell by starting the value-entry flow for the specific field
        /// inside the view instance row when allowed. Renders the appropriate dialog via injected
        /// <see cref="ICustomViewEnterValueOperation"/>.
        /// </summary>
        /// <param name="ciId">Identifier of the instance the tapped field belongs to</param>
        /// <param name="fieldId">Identifier of the tapped field</param>
        /// <param name="value">Raw value used to pre-fill the dialog with the current field value</param>
        public void OnFieldTap(int ciId, int fieldId, string value)
        {
            ShowSpinner();
            GridViewRow row = ViewSections.SelectMany(section => section.Items).FirstOrDefault(x => x.InstanceId == ciId);
            // Moving to another record first sends the one edited before. The send waits for
            // completion only when the tapped field is a signature. If the row is not displayed,
            // null is passed on to the operation.
            if (_editableCiId != ciId)
            {
                SendLastEditedRowIfNeed(row?.Fields?.FirstOrDefault(x => x.FieldId == fieldId)?.FieldType == CustomFieldType.Signature);
            }
            _editableCiId = ciId;
            _enterValueOperation.OnFieldTap(row, fieldId, value);
            HideSpinner();
        }

        /// <summary>
        /// Sends the pending edit without waiting and marks every displayed notified row as read.
        /// </summary>
        public void OnLeaveView()
        {
            SendLastEditedRowIfNeed(false);
            SetReadNotifiedAllViewedRows();
        }

        internal int BuildGeneration => _buildGeneration;

        /// <summary>
        /// Called by SelectGroup and RequestToBuildViewDataWithModes before they empty the grid, so
        /// any build already running for the old state ends without committing.
        /// </summary>
        internal void InvalidateActiveBuilds()
        {
            lock (_buildGate)
            {
                _buildGeneration++;
            }
        }

        /// <summary>
        /// Example: a build captures generation 4, SelectGroup then raises it to 5, and the commit
        /// with 4 returns false and leaves ViewSections untouched.
        /// </summary>
        internal bool TryCommitViewSections(IList<GridViewSection> sections, int buildGeneration)
        {
            lock (_buildGate)
            {
                if (buildGeneration != _buildGeneration)
                {
                    return false;
                }

                ViewSections = sections;
                return true;
            }
        }

        /// <summary>
        /// Does not bump the generation, so the rows already shown stay, and FillLayoutWithData
        /// only adds instances that are not yet present. It passes false so the toolbar actions are
        /// not rebuilt.
        /// </summary>
        private void StartInstancesRebuild(Action showSpinner)
        {
            _isNetOperationComplete = false;
            showSpinner();
            _reloadTryCount = 0;
            Task.Factory.StartNew(() =>
            {
                SyncNextCustomViewInstancesSync();
                BuildViewData(false);
            });
        }

        #region Methods

        /// <summary>
        /// Requests for the view that is being built are dropped while a build runs; a different
        /// view id goes ahead and supersedes the running build. Background requests, used by quick
        /// search, show no spinner.
        /// </summary>
        protected void RequestToBuildViewDataWithModes(
            int coId,
            int viewId,
            string conditions,
            IDictionary<string, object> options,
            bool needRebuildActions = true,
            bool isBackground = false)
        {
            Logger.Trace(
                $"RequestToBuildViewDataWithModes: coId = {coId}, " +
                $"viewId = {viewId}, conditions = {conditions ?? string.Empty}, " +
                $"options = {JsonConvert.SerializeObject(options)}");
            // Because of this check, a quick search that fires during a build of the same view is
            // dropped, while _query still holds the new text.
            if (!_isNetOperationComplete && (_viewId == viewId)) return;

            _isNetOperationComplete = false;

            if (!isBackground)
            {
                ShowSpinner();
            }

            // Counted before the Clear below, and only for the same view. A different view starts
            // again from one page.
            _restoreRowsTarget = _viewId == viewId ? ViewSections.Sum(x => x.Items.Count) : 0;

            InvalidateActiveBuilds();
            ViewSections.Clear();

            if (_viewId != viewId)
            {
                // Group selection survives a rebuild of the same view but is reset when the view
                // changes.
                _selectedGroupId = null;
            }

            _coId = coId;
            _viewId = viewId;
            _conditions = conditions;
            _options = options ?? new Dictionary<string, object>();

            _reloadTryCount = 0;
            Task.Factory.StartNew(() => BuildViewData(needRebuildActions));
        }

        protected void BuildViewData(bool needRebuildActions = true)
        {
            // Captured before any shared state is read. The commit at the end and inside
            // FillLayoutWithData only proceeds while this number is still current.
            var buildGeneration = _buildGeneration;
            try
            {
                var customView = GetView();
                switch (customView.ViewType)
                {
                    case CustomViewType.CoViewTypeMap:
                        HideSpinner();
                        OpenMapView(_coId, _viewId, _conditions, string.Empty, string.Empty, 0, FormModes.View);
                        _isNetOperationComplete = true;
                        return;
                    case CustomViewType.CoViewTypeMapV2:
                        HideSpinner();
                        int parentCoId = 0;
                        int parentObjectId = 0;

                        // "embedded_to" is expected as an ExpandoObject holding "model", an object
                        // alias that is resolved to its id, and "record_id". When the option is
                        // absent or has another type, both parent ids stay 0.
                        if (_options.ContainsKey("embedded_to"))
                        {
                            var openParentObject = _options["embedded_to"] as ExpandoObject;
                            if (openParentObject != null)
                            {
                                var parentObject = new Dictionary<string, object>(openParentObject);
                                string alias = Convert.ToString(parentObject["model"]);
                                parentCoId = _objectController.GetCustomObjectBy(alias)?.Id ?? 0;
                                parentObjectId = Convert.ToInt32(parentObject["record_id"] ?? 0);
                            }
                        }
                        OpenMapCo2View(_coId, _viewId, parentCoId, parentObjectId, -1);
                        _isNetOperationComplete = true;
                        return;
                    case CustomViewType.CoViewTypeCalendar:
                        HideSpinner();
                        if (IsCo1)
                        {
                            OpenCalendar(_coId, _viewId);
                        }
                        else
                        {
                            OpenCalendarCo2(_coId, _viewId);
                        }
                        _isNetOperationComplete = true;
                        return;
                    case CustomViewType.CoViewTypeReport:
                        HideSpinner();
                        OpenReport(_coId, _viewId);
                        _isNetOperationComplete = true;
                        return;
                    case CustomViewType.CoViewTypeGrid:
                        // Local copies let the background JS build use the ids as they were when
                        // this build started, even if the fields change meanwhile.
                        int coId = _coId;
                        int viewId = _viewId;
                        bool isCo1 = IsCo1;
                        // For engines other than Co1, the JS environment is built in parallel with
                        // loading the layout, and the result is awaited just below.
                        var js = isCo1 ? null : Task.Run(() => BuildJsEnvironmentInBackground(coId, viewId));
                        var customLayout = GetLayout(customView.Layout?.Id ?? NullId);
                        bool canOpenForm = customView.CanOpenForm;
                        bool isEditable = customView.IsEditable;

                        if (!isCo1)
                        {
                            _js = js.GetAwaiter().GetResult();
                            SetViewToJs(_coId, _viewId);
                            // For engines other than Co1, the view's cell-edit condition,
                            // evaluated once in the new environment, replaces the view's
                            // IsEditable flag.
                            isEditable = _js.CalculateFunction(customView.CellEditCondition);
                        }
                        var layoutTemplate = CreateLayoutTemplate(customLayout, customView.DisplayEditIcon, isEditable);
                        var appearance = _appearanceController.GetEntryBy(_coId, customView.Appearance);
                        var filter = GetFilter(customView.Filter?.Id ?? NullId);
                        // Returns false only when a newer build has taken over; in that case this
                        // build leaves the busy flag and spinner to the newer one.
                        if (!FillLayoutWithData(layoutTemplate, customLayout.ContentSort, canOpenForm, appearance, customView.ShowActionsOnGrid, filter, buildGeneration))
                        {
                            // A newer build is in flight — do NOT commit _isNetOperationComplete (the newer build owns it).
                            return;
                        }

                        // Refines the rough per-column edit flags of the template into per-row
                        // rights for the committed rows.
                        if (isEditable)
                        {
                            RecalculateAccess();
                        }
                        break;
                    default:
                        HideSpinner();
                        Logger.Error("Wrong view type");
                        _isNetOperationComplete = true;
                        ShowViewLoadingError(_l10NProvider.GetStringFor("wrong_view_type", "Wrong view type"));
                        return;
                }
            }
            catch (Exception ex)
            {
                RaiseDataLoadingErrorEvent();
                Logger.Debug(ex.Message + " " + ex.StackTrace, ex);

                if (!IsOffline && _reloadTryCount < MaxReloadTryCount)
                {
                    _reloadTryTimer.Enabled = true;
                    _reloadTryCount++;
                    return;
                }

                ShowViewLoadingError(ex.Message);
                Logger.Error(ex.Message + " " + ex.StackTrace, ex);
            }

            // A newer build may have taken over — only the latest build commits and clears the flag.
            if (buildGeneration != _buildGeneration)
            {
                return;
            }

            // Reached after a committed grid build or a final failure; a later failure gets a
            // fresh set of retries.
            _reloadTryCount = 0;

            // if false - Toolbars won't be regenerated, saves preferences
            if (needRebuildActions)
            {
                ConstructViewActions();
            }
            CompleteBuildViewData();
        }

        /// <summary>
        /// Completes data building by clearing the lastly fetched data, raising event for updating data set and showing title
        /// </summary>
        /// <param name="needClearLastSections">Requires cleaning last fetched data on the lower level</param>
        protected void CompleteBuildViewData(bool needClearLastSections = false)
        {
            // The event is raised before the title is built and the flag is set. The empty-results
            // message appears only when a search is active and no section has rows.
            if (needClearLastSections)
            {
                ViewSections.Clear();
            }

            RaiseDataSetChangedEvent();

            BuildAndUpdateTitle();
            _isNetOperationComplete = true;

            HideSpinner();
            if (ViewSections.Count == 0 && !string.IsNullOrEmpty(_query))
            {
                ShowEmptyTableMessage(_l10NProvider.GetStringFor("no_search_results", "No search results"));
            }
        }

        /// <summary>
        /// Always updates the title, then shows at most one notice: newer server data, which takes
        /// priority, or the object's own HasNewWork status. The object name falls back to the
        /// localized "Unknown" when there is no plural.
        /// </summary>
        protected virtual void BuildAndUpdateTitle()
        {
            Logger.Trace("BuildAndUpdateTitle called");

            CustomObject customObject = _objectController.GetCustomObjectBy(_coId);
            string objectName = _l10NProvider.GetStringFor(customObject?.Id ?? NullId, "object.plural", customObject?.Plural)
                                ?? _l10NProvider.GetStringFor("unknown", "Unknown");
            string lastTimeUpdated = (GetCurrentInstanceView()?.LastSyncTime ?? 0L).ToLastSyncDateFormat(_serverTimeProvider.CurrentTime);
            var instancesUpdate = _instanceController.GetModel().GetInstancesUpdate(_coId);
            var isNeedUpdate = IsNeedUpdate();
            UpdateTitle?.Invoke(objectName, lastTimeUpdated, isNeedUpdate);

            if (isNeedUpdate)
            {
                ShowViewLoadingError(_l10NProvider.GetStringFor("pull_down_for_changes", "New updates are available\nPlease, pull down to see changes"));
                return;
            }

            Logger.Trace("Updates are not available");

            if (customObject != null && customObject.Status == CustomObjectStatuses.HasNewWork)
            {
                ShowViewLoadingError(_l10NProvider.GetStringFor("updates_available", "New updates available"));
            }
        }

        /// <summary>
        /// True only when the update record has HasNewWork and its time is later than the local
        /// view's last sync. A missing update record, or any other status, gives false.
        /// </summary>
        private bool IsNeedUpdate()
        {
            var lastLocalSyncTime = GetCurrentInstanceView()?.LastSyncTime ?? 0L;
            var instancesUpdate = _instanceController.GetModel().GetInstancesUpdate(_coId);
            if (instancesUpdate != null && instancesUpdate.Status == CustomInstancesUpdateStatuses.HasNewWork)
            {
                return instancesUpdate.Time.PortalToDateTime().Ticks - lastLocalSyncTime.ToDateTime().Ticks > 0;
            }

            return false;
        }

        /// <summary>
        /// Uses the related view of a parent record only when all three parent ids are set;
        /// otherwise it uses the plain view keyed by object, view, conditions and query.
        /// </summary>
        private CustomInstanceView GetCurrentInstanceView()
        {
            if (_parentCoId != 0 && _parentCiId != 0 && _parentFieldId != 0)
            {
                return _instanceViewController.GetRelatedInstanceView(
                    _viewId,
                    _coId,
                    _parentCiId,
                    _parentCoId,
                    _parentFieldId,
                    _query);
            }

            return _instanceViewController.GetInstanceView(_coId, _viewId, _conditions, _query);
        }

        /// <summary>
        /// Looks locally, syncs the object's views once if the view is not found, and throws a
        /// localized error if it is still missing. BuildViewData's catch turns that into a retry or
        /// an error message.
        /// </summary>
        protected CustomView GetView()
        {
            var customView = _viewController.GetEntryBy(_coId, _viewId);
            if (customView == null)
            {
                _viewController.SyncForCoBySync(_coId);
                customView = _viewController.GetEntryBy(_coId, _viewId);
                if (customView == null)
                {
                    throw new Exception(string.Format(_l10NProvider.GetStringFor("cant_find_view_by_ids", "Can't find view with specif id = {0}, coId = {1}"), _viewId, _coId));
                }
            }
            return customView;
        }

        /// <summary>
        /// NullId throws at once without a sync. Otherwise it looks locally, syncs once, and throws
        /// if the layout is still missing.
        /// </summary>
        protected CustomLayout GetLayout(int layoutId)
        {
            if (layoutId == NullId)
            {
                throw new Exception(_l10NProvider.GetStringFor("json_err_layout_null", "Json error: layout is null"));
            }

            var customLayout = _layoutController.GetEntryBy(_coId, layoutId);
            if (customLayout == null)
            {
                _layoutController.SyncForCoBySync(_coId);
                customLayout = _layoutController.GetEntryBy(_coId, layoutId);
                if (customLayout == null)
                    throw new Exception(_l10NProvider.GetStringFor("cant_find_layout_with_specif_id", "Can't find layout with specif id =") + $" {layoutId}");
            }
            return customLayout;
        }

        /// <summary>
        /// Unlike view and layout, a missing filter gives null instead of an exception, and a null
        /// condition lets every instance pass IsSuit.
        /// </summary>
        private CustomFilter GetFilter(int filterId)
        {
            if (filterId == NullId) return null;

            var customFilter = _filterController.GetEntryBy(_coId, filterId);
            if (customFilter != null) return customFilter;

            _filterController.SyncForCoBySync(_coId);
            return _filterController.GetEntryBy(_coId, filterId);
        }

        protected CustomInstanceView GetInstanceViewSafe()
        {
            try
            {
                return GetInstanceView();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message + " " + ex.StackTrace, ex);
                return null;
            }
        }

        /// <summary>
        /// The stored view is used unless it is missing or not reliable; then the first page is
        /// synced. If it is still missing while offline, the view stored without a query is used,
        /// and only then does it throw.
        /// </summary>
        protected virtual CustomInstanceView GetInstanceView()
        {
            var customInstanceView = _instanceViewController.GetInstanceView(_coId, _viewId, _conditions, _query);
            if (customInstanceView == null || !customInstanceView.IsReliable)
            {
                _instanceViewController.SyncInstanceViewFromServerByOffsetSync(_coId, _viewId, _conditions, _query, RecordsLimit);
                customInstanceView = _instanceViewController.GetInstanceView(_coId, _viewId, _conditions, _query);

                if (customInstanceView == null && IsOffline)
                {
                    customInstanceView = _instanceViewController.GetInstanceView(_coId, _viewId, _conditions, query: null);
                }
                if (customInstanceView == null)
                {
                    throw new Exception(_l10NProvider.GetStringFor("cant_find_instance_view_with_specif_id", "Can't find InstanceView with specif id =") + $" {_viewId}");
                }
            }

            return customInstanceView;
        }

        /// <summary>
        /// Both overloads return null when the cache has no field list for the object, and null
        /// when no field matches.
        /// </summary>
        protected ICustomField GetFieldSafe(int coId, int fieldId)
        {
            IList<ICustomField> fields = _fieldsCache.GetFieldsBy(coId);
            if (fields == null)
            {
                return null;
            }

            return fields.FirstOrDefault(x => x.Id == fieldId);
        }

        protected ICustomField GetFieldSafe(int coId, string alias)
        {
            IList<ICustomField> fields = _fieldsCache.GetFieldsBy(coId);
            if (fields == null)
            {
                return null;
            }

            return fields.FirstOrDefault(x => x.Alias == alias);
        }

        /// <summary>
        /// Cells are grouped by row, ordered by column within a row, and rows by row number.
        /// Example in one row: a cell at column 0 of width 3 and a cell at column 2 of width 2
        /// overlap, so the second moves to column 3 and fits (3+2=5); a further cell would start at
        /// 5 and get width 0, so it is dropped.
        /// </summary>
        private IList<GridViewField> CreateLayoutTemplate(CustomLayout layout, bool displayEditIcon, bool isEditable)
        {
            if (layout.ListCell == null)
            {
                throw new Exception(_l10NProvider.GetStringFor("json_err_layout_grid_null", "Json error: layout's grid is null"));
            }

            List<GridViewField> layoutTemplate = new List<GridViewField>();

            layout.ListCell
                .ToList()
                .GroupBy(x => x.FieldPosition.Row)
                .Select(g => g.ToList().OrderBy(x => x.FieldPosition.Column))
                .OrderBy(g => g.FirstOrDefault()?.FieldPosition?.Row)
                .ToList()
                .ForEach(columns =>
                {
                    foreach (var cell in columns)
                    {
                        var currentColumn = cell.FieldPosition.Column;
                        // A positive Colspan wins over Width.
                        var fieldWidth = cell.FieldPosition.Colspan > 0 ? cell.FieldPosition.Colspan : cell.FieldPosition.Width;
                        var lastItem = layoutTemplate.LastOrDefault();

                        if (lastItem?.Row == cell.FieldPosition.Row && lastItem.Column + lastItem.Width > currentColumn)
                        {
                            currentColumn = lastItem.Column + lastItem.Width;
                        }

                        if (currentColumn + fieldWidth > MaxColumnCount)
                        {
                            fieldWidth = MaxColumnCount - currentColumn;
                        }

                        if (fieldWidth > 0)
                        {
                            // Field cells get a title only when ShowName is set; labels always
                            // show their text. Any non-empty title gets a trailing colon.
                            string fieldTitle = cell.ShowName ? _l10NProvider.GetStringFor(_coId, cell.DisplayName, cell.DisplayName) : string.Empty;

                            string fieldType = "field";
                            if ((int)cell.Type == (int)LayoutElementTypes.Label)
                            {
                                fieldTitle = _l10NProvider.GetStringFor(_coId, cell.DisplayName, cell.DisplayName);
                                fieldType = "label";
                            }

                            // Only cells with a positive field id look up a field. Labels and
                            // unbound cells get null, which maps to the Unknown type, so they
                            // never get an edit icon or inline editing.
                            var fieldItem = cell.Field?.Id > 0
                                ? _fieldsCache.GetFieldsBy(_coId).FirstOrDefault(x => x.Id == (cell.Field?.Id ?? NullId))
                                : null;

                            var gridViewField = new GridViewField(fieldItem, _coId, _l10NProvider)

                            {
                                Title = fieldTitle.Length > 0 ? fieldTitle + ":" : string.Empty,
                                Placeholder = cell.ShowPlaceholder ? cell.Placeholder : string.Empty,
                                Row = cell.FieldPosition.Row,
                                Column = currentColumn,
                                Width = fieldWidth,
                                ItemColor = cell.FieldStyle.Color,
                                IsBold = cell.FieldStyle.IsBold,
                                IsItalic = cell.FieldStyle.IsItalic,
                                IsWrap = cell.FieldStyle.IsWrap,
                                FontSize = cell.FieldStyle.Size,
                                TextAlign = cell.FieldStyle.Align,
                                Type = fieldType,
                                DisplayEditIconBase = displayEditIcon && CanDisplayEditIcon(fieldItem?.FieldType ?? CustomFieldType.Unknown),
                                IsEditable = isEditable && fieldType.Equals("field"),
                                IsInlineEditing = isEditable && IsInlineEditing(fieldItem?.FieldType ?? CustomFieldType.Unknown),
                                MinValue = fieldItem.GetMinValue(),
                                MaxValue = fieldItem.GetMaxValue(),
                                MaxLength = fieldItem.GetMaxLength()
                            };
                            layoutTemplate.Add(gridViewField);
                        }
                    }
                });

            return layoutTemplate;

        }

        /// <summary>
        /// Also decides which cells RecalculateAccess recomputes, so types listed here are never
        /// editable from the grid.
        /// </summary>
        private static bool CanDisplayEditIcon(CustomFieldType fieldType)
        {
            switch (fieldType)
            {
                case CustomFieldType.Id:
                case CustomFieldType.Attachments:
                case CustomFieldType.Formula:
                case CustomFieldType.Link:
                case CustomFieldType.Unknown:
                    return false;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Only integer, float and string cells can be edited inline; other types go through the
        /// value-entry dialog.
        /// </summary>
        private static bool IsInlineEditing(CustomFieldType fieldType)
        {
            return fieldType == CustomFieldType.Integer || fieldType == CustomFieldType.Float || fieldType == CustomFieldType.String;
        }

        /// <summary>
        /// Fills layout with data (based on layout template).
        /// </summary>
        /// <param name="layoutTemplate">Layout template</param>
        /// <param name="sortCondition">Sort direction object</param>
        /// <param name="canOpenForm">Allows to open form for single record</param>
        /// <param name="appearance">Entity of Custom Appearance for records in List View</param>
        /// <param name="showHotButtons">Allows to show actions on lis view</param>
        /// <param name="customFilter">Custom filter to filter CI</param>
        /// <param name="buildGeneration">Build generation this call belongs to — commit happens only while it's current</param>
        protected virtual bool FillLayoutWithData(IList<GridViewField> layoutTemplate, SortCondition sortCondition, bool canOpenForm, CustomAppearance appearance, bool showHotButtons, CustomFilter customFilter, int buildGeneration)
        {
            // Rows start from the current sections, so already loaded rows stay. Not-synchronized
            // rows whose status changed are removed so they are rebuilt in the right section. Then
            // ids are fetched, up to the limit of new rows is created, the result is sorted, empty
            // sections are dropped, and the sections are committed.
            ICustomField sortField = GetSortField(sortCondition);

            List<GridViewSection> sectionItems = CheckNotSyncSection(GetViewSectionsCopy());

            var instancesIdsTuple = GetInstancesIds(sortCondition);

            IList<CustomAction> hotButtonActions = GetAllHotButtonActions();

            // Co1 has no JS environment at this point, and GetHotButtons evaluates conditions in
            // _js, so it is built here, but only when hot buttons exist.
            if (hotButtonActions.Count > 0 && IsCo1)
            {
                BuildJsEnvironment();
            }

            CustomInstance lastSubmittedInstance = _submittedManager.GetLastSubmittedInstance();

            int recordCounter = 0;
            foreach (int ciId in instancesIdsTuple.Item1)
            {
                // Counts only rows added in this call: with a limit of 15 and 15 rows already
                // shown, a next-page load adds up to 15 more. A restore target of 40 raises the
                // cap to 40.
                if (recordCounter >= Math.Max(RecordsLimit, _restoreRowsTarget)) break;

                // Skips ids already shown; this also keeps duplicate ids from the id list out.
                if (sectionItems.Any(x => x.Items.Any(y => y.InstanceId == ciId))) continue;

                try
                {
                    GridViewRow gridViewRow = CreateGridRow(ciId, layoutTemplate, sortField, canOpenForm, appearance, customFilter, instancesIdsTuple.Item2, lastSubmittedInstance);
                    if (gridViewRow == null) continue;

                    if (showHotButtons)
                    {
                        gridViewRow.Actions = GetHotButtons(hotButtonActions, gridViewRow);
                    }

                    // Index 1 is the synchronized section and 0 the not-synchronized one; this
                    // relies on GetViewSectionsCopy returning both sections ordered by Order.
                    int sectionIndex = GetRowSectionIndex(gridViewRow.Status);

                    sectionItems[sectionIndex].Items.Add(gridViewRow);

                    recordCounter++;
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message + " " + e.StackTrace, e);
                }
            }

            List<GridViewSection> viewSections = SortRecords(sectionItems, sortCondition)
                .Where(x => x.Items.Count > 0)
                .ToList();

            if (!TryCommitViewSections(viewSections, buildGeneration))
            {
                return false;
            }

            if (!_restoreRowsTarget.Equals(0))
            {
                _restoreRowsTarget = 0;
            }

            if (viewSections.Count == 0)
            {
                ShowMessage?.Invoke(_l10NProvider.GetStringFor("no_available_data", "No available data"), "warning");
            }



            // Logs the ids on another task; the sections passed are the working list, not the
            // filtered committed one.
            Task.Factory.StartNew(() => PrintGridViewSection(sectionItems, _viewId));

            return true;
        }

        /// <summary>
        /// Null when the layout has no sort or its direction is None; otherwise the cached field
        /// whose id the sort names.
        /// </summary>
        protected ICustomField GetSortField(SortCondition sortCondition)
        {
            if (sortCondition == null || sortCondition.Direction == LayoutSortOrder.None)
            {
                return null;
            }

            return _fieldsCache.GetFieldsBy(_coId).FirstOrDefault(x => x.Id == sortCondition.Field.Id);
        }

        private GridViewRow CreateGridRow(int ciId, IList<GridViewField> layoutTemplate, ICustomField sortField, bool canOpenForm,
            CustomAppearance appearance, CustomFilter customFilter, bool alreadyFiltered, CustomInstance lastSubmittedInstance)
        {
            CustomInstance instanceFull = _instanceController.GetInstanceBy(_coId, ciId);

            // A row is skipped for a missing or not-inserted instance, for one waiting to close or
            // be deleted, for one failing the view filter (checked only when the ids were not
            // already filtered by the server), or for one failing the subclass filter.
            if (instanceFull == null
                || !instanceFull.Inserted
                || instanceFull.Status == CustomInstanceStatuses.WaitingClose
                || instanceFull.Status == CustomInstanceStatuses.WaitingDelete
                || (!alreadyFiltered && !IsSuit(instanceFull, customFilter?.Condition))
                || !IsSuitAdditionalFilter(instanceFull)
            )
            {
                return null;
            }

            // Each row gets its own copy of the template, because GetFieldValues and appearance
            // rules change field objects in place.
            var rowFields = DeepCopy(layoutTemplate);
            if (!FillRowsAndCheckIsInstanceSuitQuery(instanceFull, rowFields, alreadyFiltered))
            {
                return null;
            }

            string rowBgColor = ApplyAppearance(appearance, instanceFull, rowFields);

            return new GridViewRow
            {
                Fields = rowFields,
                RowBgColor = rowBgColor,
                Actions = new List<CustomActionPresenterItem>(),
                SortField = sortField != null ? GetVisibleFieldValue(instanceFull, new GridViewField(sortField, NullId)) : null,
                InstanceId = instanceFull.Id,
                ObjectId = _coId,
                ViewId = _viewId,
                ParentCoId = _parentCoId,
                ParentCiId = _parentCiId,
                IsNotified = _notificationController.IsInstanceNotifiedBy(_coId, _viewId, instanceFull.Id),
                Status = GetRowStatus(instanceFull.Status),
                CanOpenForm = canOpenForm,
                IsError = instanceFull.Status.Equals(CustomInstanceStatuses.RejectedbySystem),
                IsNoSync = (instanceFull.LastSyncTime == 0 || instanceFull.Status.Equals(CustomInstanceStatuses.Edit) || instanceFull.Status.Equals(CustomInstanceStatuses.RejectedbyUser)),
                IsSubmitted = IsSubmitted(instanceFull, lastSubmittedInstance),
                Inserted = instanceFull.Inserted
            };
        }

        /// <summary>
        /// Changes the section objects shared with ViewSections in place. A not-synchronized row
        /// whose stored instance now maps to another row status is removed, so FillLayoutWithData
        /// no longer sees its id and rebuilds it in the right section. A missing instance is
        /// treated as New.
        /// </summary>
        private List<GridViewSection> CheckNotSyncSection(List<GridViewSection> viewSections)
        {
            var notSyncSections = viewSections.FirstOrDefault(x => x.Name.Equals(_notSynchronizedSectionName))?.Items ?? new List<GridViewRow>();

            int i = 0;
            while (i < notSyncSections.Count)
            {
                GridViewRow row = notSyncSections[i];
                var status = GetRowStatus(_instanceController.GetInstanceBy(row.ObjectId, row.InstanceId)?.Status ?? CustomInstanceStatuses.New);

                if (!Equals(status, row.Status))
                {
                    notSyncSections.Remove(row);
                }
                else
                {
                    i++;
                }
            }

            return viewSections;
        }

        /// <summary>
        /// Item2 says whether the ids were already filtered and searched by the server. Errors give
        /// an empty list and false, which shows an empty grid.
        /// </summary>
        protected virtual Tuple<IList<int>, bool> GetInstancesIds(SortCondition sortCondition)
        {
            try
            {
                CustomInstanceView instVIew = GetInstanceViewSafe();
                if (instVIew == null || IsOffline)
                {
                    // Offline or without a view, the main view lists unsynced inserted instances
                    // first, then all local instances ordered by the sort field, with no
                    // duplicates. Because the flag is false, the view filter and search are then
                    // applied locally per row.
                    if (_actionViewMode?.MainView == true)
                    {
                        var notSyncInst = _instanceController.GetNotSyncInstances(_coId)
                            .Where(x => x.Inserted)
                            .Select(x => x.Id).ToList();

                        var sortConditionBy = sortCondition != null && sortCondition.Direction != LayoutSortOrder.None
                            ? _fieldsCache.GetFieldsBy(_coId).FirstOrDefault(x => x.Id == sortCondition.Field.Id)
                            : null;

                        List<ICondition> orderConditions = sortConditionBy == null
                            ? new List<ICondition>()
                            : new List<ICondition>
                            {
                                _instanceConditionFactory.CreateOrderCondition(sortConditionBy.Alias, sortCondition.Direction.Equals(LayoutSortOrder.Asc), IsNumberType(sortConditionBy))
                            };

                        notSyncInst.AddUniqueRange(_instanceController.GetModel().GetLocalInstancesBy(_coId, orderConditions));
                        Logger.Trace($"GetInstancesIds locally for coId '{_coId}', ids '{string.Join(",", notSyncInst)}'");
                        return Tuple.Create<IList<int>, bool>(notSyncInst, false);
                    }
                }

                // Reached online with a stored view, or when the view is not the main view;
                // GetInstances then builds the list from the view's groups.
                return Tuple.Create(GetInstances(instVIew), true);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message + " " + e.StackTrace, e);
                return Tuple.Create((IList<int>)new List<int>(), false);
            }
        }

        protected bool IsNumberType(ICustomField field)
        {
            return Equals(field.FieldType, CustomFieldType.Integer) || Equals(field.FieldType, CustomFieldType.Float) ||
                   Equals(field.FieldType, CustomFieldType.Id) || Equals(field.FieldType, CustomFieldType.Link);
        }

        /// <summary>
        /// A match resets the manager, so the last submitted record is flagged on only one row
        /// build.
        /// </summary>
        private bool IsSubmitted(CustomInstance instanceFull, CustomInstance lastSubmittedInstance)
        {
            bool isSubmitted = instanceFull.Id == lastSubmittedInstance?.Id && instanceFull.CoId == lastSubmittedInstance.CoId;
            if (isSubmitted)
            {
                _submittedManager.ResetSubmittedInstance();
            }
            return isSubmitted;
        }

        /// <summary>
        /// Syncs only when the object has no actions stored at all. Only record actions flagged as
        /// client hot buttons are returned.
        /// </summary>
        protected IList<CustomAction> GetAllHotButtonActions()
        {
            var actions = _actionController.GetEntriesBy(_coId);
            if (actions.Count > 0)
            {
                return actions.Where(x => x.ActionType == CustomActionType.CoRecord && x.ClientHotButton).ToList();
            }

            _actionController.SyncForCoBySync(_coId);

            return _actionController.GetEntriesBy(_coId)
                .Where(x => x.ActionType == CustomActionType.CoRecord && x.ClientHotButton)
                .ToList();
        }

        /// <summary>
        /// A new list with the same section objects; both named sections are added when missing and
        /// ordered by Order, so the not-synchronized section is at index 0.
        /// </summary>
        private List<GridViewSection> GetViewSectionsCopy()
        {
            var viewSections = ViewSections.ToList();

            if (viewSections.FirstOrDefault(x => Equals(x.Name, _notSynchronizedSectionName)) == null)
            {
                viewSections.Add(NewSection(_notSynchronizedSectionName));
            }
            if (viewSections.FirstOrDefault(x => Equals(x.Name, _synchronizedSectionName)) == null)
            {
                viewSections.Add(NewSection(_synchronizedSectionName));
            }

            return viewSections.OrderBy(x => x.Order).ToList();
        }

        /// <summary>
        /// Rules are applied in order, so a later matching rule overwrites what an earlier one set.
        /// Field data for filters is computed once per row on the first rule that has a filter, and
        /// a JS environment is created only for filters containing "js:"; it is disposed at the
        /// end. Returns the last non-empty row background, or null.
        /// </summary>
        protected string ApplyAppearance(CustomAppearance appearance, CustomInstance instanceFull, IList<GridViewField> rowFields)
        {
            IList<ICustomField> fields = null;
            IList<IJsFieldData> jsData = null;
            IJsEnvironment js = null;
            string rowBgColor = null;

            foreach (var rule in appearance?.Rules ?? new List<CustomAppearanceRule>())
            {
                if (!string.IsNullOrEmpty(rule.Filter) && jsData == null)
                {
                    fields = _fieldsCache.GetFieldsBy(_coId).ToList();
                    jsData = _prepareJsHelper.CalculateJsData(instanceFull, fields);
                }
                if (!string.IsNullOrEmpty(rule.Filter) && rule.Filter.Contains("js:") && js == null)
                {
                    js = _prepareJsHelper.PrepareJsEnvironment(instanceFull, fields, ref jsData);
                }
                // A rule without a filter applies to every row; a filter that throws counts as no
                // match.
                if (IsSuit(rule.Filter, jsData, js))
                {
                    switch (rule.ApplyTo)
                    {
                        case AppearanceRuleApplyTo.Row:
                            foreach (GridViewField field in rowFields)
                            {
                                ApplyRuleFor(field, rule);
                            }

                            if (!string.IsNullOrEmpty(rule.BgColor))
                            {
                                rowBgColor = rule.BgColor;
                            }
                            break;
                        case AppearanceRuleApplyTo.Field:
                            if (!string.IsNullOrEmpty(rule.Field))
                            {
                                // A field rule targets the first cell whose alias equals the
                                // rule's field; a rule naming an alias that is not on the layout
                                // does nothing.
                                GridViewField field = rowFields.FirstOrDefault(x => Equals(x.FieldAlias, rule.Field));
                                if (field != null)
                                {
                                    ApplyRuleFor(field, rule);
                                }
                            }

                            break;
                    }
                }
            }

            js?.Dispose();
            jsData?.Clear();
            fields?.Clear();

            return rowBgColor;
        }

        private bool IsSuit(string filter, IList<IJsFieldData> jsData, IJsEnvironment js)
        {
            try
            {
                return string.IsNullOrEmpty(filter) || _filterCalculationService.IsSuit(filter, jsData, js);
            }
            catch (Exception e)
            {
                Logger.Error($"IsSuit for '{filter}' throws {e.Message} {e.StackTrace}", e);
                return false;
            }
        }

        /// <summary>
        /// Evaluated with the fields of the instance's own object. An empty filter passes, and an
        /// exception is logged and counts as not suitable.
        /// </summary>
        private bool IsSuit(CustomInstance instanceFull, string filter)
        {
            try
            {
                return string.IsNullOrEmpty(filter) ||
                       _filterCalculationService.IsSuit(filter, instanceFull, _fieldsCache.GetFieldsBy(instanceFull?.CoId ?? NullId));
            }
            catch (Exception e)
            {
                Logger.Error($"IsSuit for '{filter}' throws {e.Message} {e.StackTrace}", e);
                return false;
            }
        }

        /// <summary>
        /// Bold, italic, text color, strike-through and background are always overwritten, even
        /// with empty values, so a later rule can clear an earlier one's colors. Only a
        /// transformation of Unchanged keeps the previous transformation.
        /// </summary>
        private void ApplyRuleFor(GridViewField field, CustomAppearanceRule rule)
        {
            field.IsBold = rule.Bold;
            field.IsItalic = rule.Italic;
            field.ItemColor = rule.TextColor;
            if (rule.Transformation != AppearanceRuleTransformation.Unchanged)
            {
                field.Transformation = rule.Transformation;
            }

            field.IsLineThrough = rule.LineThrough;
            field.BgColor = rule.BgColor;
        }

        protected virtual bool IsSuitAdditionalFilter(CustomInstance instance)
        {
            return true;
        }

        /// <summary>
        /// Requires _js to be built already. The row's instance is loaded into the environment
        /// first, so each action's condition is evaluated against this row; actions whose condition
        /// fails are left out.
        /// </summary>
        protected IList<CustomActionPresenterItem> GetHotButtons(IList<CustomAction> actions, GridViewRow row)
        {
            if (actions.Count == 0)
            {
                return new List<CustomActionPresenterItem>();
            }

            var list = new List<CustomActionPresenterItem>();
            SetInstanceToJsEnvironment(row);

            foreach (CustomAction action in actions)
            {
                if (!_js.CalculateFunction(action.Condition))
                {
                    continue;
                }
                var actionName = _l10NProvider.GetStringFor(row.ObjectId, $"actions.{action.Id}.name", action.Name);
                // When the hot-button options name the None icon, the type comes from the action
                // alias; when the options are missing or name another icon, it comes from the
                // action's own icon.
                CustomActionPresenterItemTypes icon = CustomActionIcon.None.Equals(action.ClientHotButtonOptions?.Icon)
                    ? GetActionType(action.Alias)
                    : GetActionType(action.Icon);

                list.Add(new CustomActionPresenterItem(action.Id, action.Alias, actionName, _viewId, HotButtonClick,
                    action.Condition, action.Order, icon, action.ClientHotButtonOptions?.TextColor ?? "#778899" ,action.ClientHotButtonOptions?.IsBold ?? false));
            }

            return list;
        }

        /// <summary>
        /// Ignored when the item has no record id, or when the row is no longer displayed, for
        /// example after a rebuild; the row's field values go along as JS data.
        /// </summary>
        private void HotButtonClick(CustomActionPresenterItemParams actionParams)
        {
            if (!actionParams.CiId.HasValue) return;

            GridViewRow row = GetRowBy(actionParams.CiId.GetValueOrDefault());
            if (row == null) return;

            _viewActionsPresenter.HotButtonClick(actionParams.CiId.GetValueOrDefault(), actionParams.CoId,
                actionParams.ActionId, actionParams.ViewId, actionParams.ParentCiId, actionParams.ParentCoId, actionParams.ParentFieldId,
                row.Fields.Cast<IJsFieldData>().ToArray());
        }

        private GridViewRow GetRowBy(int ciId)
        {
            return ViewSections.Select(section => section.Items.FirstOrDefault(x => x.InstanceId == ciId))
                    .FirstOrDefault(row => row != null);
        }

        private CustomActionPresenterItemTypes GetActionType(string alias)
        {
            switch (alias)
            {
                case AliasForCustomCreateAction:
                    return CustomActionPresenterItemTypes.Create;
                case AliasForCustomUpdateAction:
                    return CustomActionPresenterItemTypes.Edit;
                case AliasForCustomDeleteAction:
                    return CustomActionPresenterItemTypes.Delete;
                case AliasForCustomAttachmentsAction:
                    return CustomActionPresenterItemTypes.Attachments;
                default:
                    return CustomActionPresenterItemTypes.Other;
            }
        }
        /// <summary>
        /// A plain numeric cast, so the two enums must keep matching values.
        /// </summary>
        private CustomActionPresenterItemTypes GetActionType(CustomActionIcon icon)
        {
            return (CustomActionPresenterItemTypes)icon;
        }

        protected static int GetRowSectionIndex(GridViewRowStatuses status)
        {
            return status.Equals(GridViewRowStatuses.Opened) ? 1 : 0;
        }

        /// <summary>
        /// Any status not listed throws; inside FillLayoutWithData that drops just the row being
        /// built.
        /// </summary>
        protected static GridViewRowStatuses GetRowStatus(CustomInstanceStatuses status)
        {
            switch (status)
            {
                case CustomInstanceStatuses.New:
                    return GridViewRowStatuses.New;

                case CustomInstanceStatuses.Waiting:
                    return GridViewRowStatuses.Waiting;

                case CustomInstanceStatuses.Synchronized:
                    return GridViewRowStatuses.Opened;

                case CustomInstanceStatuses.Edit:
                    return GridViewRowStatuses.Edit;

                case CustomInstanceStatuses.Close:
                    return GridViewRowStatuses.Closed;

                case CustomInstanceStatuses.RejectedbyUser:
                    return GridViewRowStatuses.Rejected;

                case CustomInstanceStatuses.WaitingClose:
                    return GridViewRowStatuses.WaitingClose;

                case CustomInstanceStatuses.RejectedbySystem:
                    return GridViewRowStatuses.Error;

                case CustomInstanceStatuses.WaitingDelete:
                    return GridViewRowStatuses.WaitingDelete;

                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }

        /// <summary>
        /// Builds the id list for the grid from the server view. Ids already displayed are
        /// excluded, and unsynced local records come first. Group records whose local copy is
        /// missing or older than the server's LastUpdateTime are collected and synced in one call,
        /// and their presave snapshots are deleted when that sync succeeds.
        /// </summary>
        protected IList<int> GetInstances(CustomInstanceView instView)
        {
            var instancesIds = new List<int>();
            var idsForSync = new List<int>();
            var presentInstances = new List<int>();

            foreach (GridViewSection section in ViewSections)
            {
                presentInstances.AddRange(section.Items.Select(x => x.InstanceId));
            }

            var notSyncInstances = _instanceController
                .GetNotSyncInstances(_coId)
                .Where(x => x.Inserted && !presentInstances.Contains(x.Id))
                .Select(x => x.Id).ToList();

            // Without groups, every unsynced inserted instance is listed. With groups, only the
            // unsynced ones that a group contains are listed, in the loop below.
            if (instView?.ListGroups == null)
            {
                foreach (int id in notSyncInstances)
                {
                    instancesIds.Add(id);
                }
            }

            var listGroups = instView?.ListGroups?.ToList();

            if (_selectedGroupId.HasValue)
            {
                // Group ids are compared with null taken as 0, the same mapping GetViewGroups
                // uses.
                listGroups = listGroups?.Where(x => (x.Id ?? 0) == _selectedGroupId).ToList();
            }

            listGroups?.ForEach(ciGroup =>
            {
                foreach (int ciId in ciGroup.ListCustomInstance.Where(x => notSyncInstances.Contains(x.Id)).Select(y => y.Id).ToList())
                {
                    instancesIds.Add(ciId);
                }

                var filteredByPresentItemsInstances =
                    ciGroup.ListCustomInstance.Select(x => x.Id).Where(y => !presentInstances.Contains(y)).ToList();

                var localInstances = _instanceController.GetModel().GetSpecifiedLocalInstances(filteredByPresentItemsInstances, _coId);

                foreach (int ciId in filteredByPresentItemsInstances)
                {
                    var instance = ciGroup.ListCustomInstance.FirstOrDefault(x => x.Id == ciId);
                    if (instance == null)
                    {
                        continue;
                    }

                    var localInstance = localInstances.FirstOrDefault(x => x.CiId == instance.Id);
                    if (localInstance == null || localInstance.Time < instance.LastUpdateTime)
                    {
                        idsForSync.Add(instance.Id);
                    }

                    // Unsynced ids were added before this loop, so they are not added again here.
                    if (!instancesIds.Contains(instance.Id))
                    {
                        instancesIds.Add(instance.Id);
                    }
                }
            });

            if (idsForSync.Count > 0 && !IsOffline)
            {
                // Only while online; a failed sync is logged, and the rows are then built from
                // whatever local data exists.
                var result = _instanceController.SyncInstancesForSync(idsForSync, _coId, RecordsLimit);
                if (result.Status != ResourceAccess.Available)
                {
                    Logger.Trace("Can't sync instances, error = " + result.ErrorMessage);
                }
                else
                {
                    foreach (var instId in idsForSync)
                    {
                        Logger.Debug($"Delete snapshots for coId='{_coId}', ciId='{instId}'");
                        _presaveInstanceResource.DeleteAll(_coId, instId);
                    }
                }
            }

            return instancesIds;
        }

        /// <summary>
        /// Fills every field cell (labels are skipped) and reports whether the row matches the
        /// search: it matches when there is no query, when the server already filtered, or when any
        /// field's visible value contains the query. All cells are filled even after a match.
        /// </summary>
        private bool FillRowsAndCheckIsInstanceSuitQuery(CustomInstance instance, IList<GridViewField> rowFields, bool alreadyFiltered)
        {
            bool isSuit = string.IsNullOrEmpty(_query) | alreadyFiltered;
            if (rowFields != null)
            {
                rowFields.ToList().ForEach(item =>
                {
                    if (!item.Type.Equals("field"))
                    {
                        return;
                    }

                    // GetFieldValues changes the item in place and returns the same object;
                    // assigning it to the lambda parameter has no effect outside.
                    item = GetFieldValues(instance, item);
                    if (!isSuit && item.VisibleValue.ContainsSafe(_query))
                    {
                        isSuit = true;
                    }
                });
            }

            return isSuit;
        }

        /// <summary>
        /// Changes viewItem in place and returns it. When the instance has no value for the field,
        /// the item keeps the template's values. Types whose special case does not apply fall
        /// through to the raw value, with null becoming an empty string.
        /// </summary>
        protected GridViewField GetFieldValues(CustomInstance instanceFull, GridViewField viewItem)
        {
            IList<CustomDynamicParam> dynamicParams = instanceFull?.DynamicParams ?? new List<CustomDynamicParam>();

            var dynamicParam = dynamicParams.FirstOrDefault(x => x.Id == viewItem.FieldId);
            if (dynamicParam == null)
            {
                return viewItem;
            }

            switch (viewItem.FieldType)
            {
                case CustomFieldType.Enum:
                    if (!string.IsNullOrEmpty(dynamicParam.Value))
                    {
                        viewItem.VisibleValue = GetVisibleValueForEnum(_l10NProvider, _coId, viewItem, dynamicParam.Value);
                        viewItem.Value = dynamicParam.Value;
                        return viewItem;
                    }
                    break;
                case CustomFieldType.Reference:
                    // The visible text is built from the display format using the referenced
                    // object's fields, falling back to the reference name. Value is the id as
                    // text, or empty when the id is 0 or less.
                    if (!string.IsNullOrEmpty(dynamicParam.DefaultValue?.Name))
                    {
                        var refFields = _fieldsCache.GetFieldsBy(viewItem.RefCoId);
                        var visualValue = CustomFieldsHelper.RefVisualValueInDisplayFormat(refFields, viewItem.DisplayFormat, dynamicParam.DefaultValueData, _coId, _l10NProvider);
                        viewItem.VisibleValue = visualValue.Length > 0 ? visualValue : dynamicParam.DefaultValue?.Name;
                        viewItem.Value = dynamicParam.DefaultValue == null || dynamicParam.DefaultValue.Id <= 0
                            ? string.Empty
                            : $"{dynamicParam.DefaultValue.Id}";
                        return viewItem;
                    }
                    break;

                case CustomFieldType.Date:
                    if (!string.IsNullOrEmpty(dynamicParam.Value))
                    {
                        viewItem.VisibleValue = dynamicParam.Value.ToDateTime().ToString(viewItem.IsOnlyDate ? DateFormat : DateTimeFormat, CultureInfo.InvariantCulture);
                        viewItem.Value = dynamicParam.Value;
                        return viewItem;
                    }
                    break;

                case CustomFieldType.Boolean:
                    if (!string.IsNullOrEmpty(dynamicParam.Value))
                    {
                        // Only "true", in any case, becomes Yes and "true"; every other non-empty
                        // value becomes No and "false".
                        viewItem.VisibleValue = dynamicParam.Value.ToLower().Equals("true") ? "Yes" : "No";
                        viewItem.Value = dynamicParam.Value.ToLower().Equals("true") ? "true" : "false";
                        return viewItem;
                    }
                    break;
                case CustomFieldType.Float:
                    if (!string.IsNullOrEmpty(dynamicParam.Value))
                    {
                        // en-GB formatting gives a point as the decimal separator, at least one
                        // decimal and at most five: "3" shows as "3.0", and 2.123456 shows as
                        // "2.12346".
                        viewItem.VisibleValue = dynamicParam.Value.ToDouble().ToString("0.0####", CultureInfo.GetCultureInfo("en-GB"));
                        viewItem.Value = dynamicParam.Value;
                        return viewItem;
                    }
                    break;

                case CustomFieldType.ReferenceList:
                    if (dynamicParam.DefaultValues?.Count > 0)
                    {
                        var refFields = _fieldsCache.GetFieldsBy(viewItem.RefCoId);
                        var listOfValues = dynamicParam
                            .DefaultValuesData?
                            .Select(x => CustomFieldsHelper.RefVisualValueInDisplayFormat(refFields, viewItem.DisplayFormat, x, _coId, _l10NProvider))
                            .ToArray() ?? new string[0];

                        // Visible names are joined with ", " and ids with a bare comma. When no
                        // display data is available, the reference names are shown.
                        viewItem.VisibleValue = listOfValues.Length == 0 ? string.Join(", ", dynamicParam.DefaultValues.Select(x => x.Name).ToArray()) : string.Join(", ", listOfValues);
                        viewItem.Value = string.Join(",", dynamicParam.DefaultValues.Select(x => x.Id).ToArray());
                        return viewItem;
                    }
                    // An empty list stored as "[]" keeps that raw value but shows nothing.
                    if (dynamicParam.Value == "[]")
                    {
                        viewItem.Value = dynamicParam.Value;
                        viewItem.VisibleValue = string.Empty;
                        return viewItem;
                    }

                    break;
                case CustomFieldType.Signature:
                    viewItem.Value = dynamicParam.Value;
                    viewItem.VisibleValue = GetVisibleValueForSignature(dynamicParam.Value);
                    return viewItem;
                case CustomFieldType.Attachments:
                    viewItem.Value = dynamicParam.Value ?? string.Empty;
                    // Shows the stored value, or the default text when the value is empty.
                    viewItem.VisibleValue = string.IsNullOrEmpty(dynamicParam.Value) ? dynamicParam.DefaultValue?.Text : dynamicParam.Value;
                    return viewItem;
            }

            viewItem.Value = dynamicParam.Value ?? string.Empty;
            viewItem.VisibleValue = dynamicParam.Value ?? string.Empty;

            return viewItem;
        }

        private static string GetVisibleValueForSignature(string factValue)
        {
            return SignatureFieldHelper.HasImage(factValue) ? "Signed" : "Unsigned";
        }

        /// <summary>
        /// Multiselect values are split with ToStringArray. Localized option names come from a JSON
        /// dictionary keyed by option value; when it is missing or cannot be parsed, the option's
        /// own name is used. Each value is searched through all options, and the matches are joined
        /// with ", ".
        /// </summary>
        private static string GetVisibleValueForEnum(IL10NProvider l10NProvider, int coId, GridViewField viewItem, string factValue)
        {
            string[] selectedValues = viewItem.Multiselect ? factValue.ToStringArray() : new[] { factValue };
            List<string> values = new List<string>();
            IDictionary<string, string> valuesL10N = new Dictionary<string, string>();

            var valuesL10NString = l10NProvider.GetStringFor(coId, $"fields.{viewItem.FieldId}.values", null);
            if (!string.IsNullOrEmpty(valuesL10NString))
            {
                try
                {
                    valuesL10N = JsonConvert.DeserializeObject<Dictionary<string, string>>(valuesL10NString);
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message + " " + e.StackTrace, e);
                }
            }

            foreach (string value in selectedValues)
            {
                foreach (OptionItem item in viewItem.Options)
                {
                    OptionItem foundItem = FindSelectedEnumOption(item, value);
                    if (foundItem != null)
                    {
                        values.Add(valuesL10N.TryGetValue(foundItem.Value, out var valueL10N) ? valueL10N : foundItem.Name);
                    }
                }
            }

            return string.Join(", ", values.ToArray());
        }

        /// <summary>
        /// Only leaf options (Body null) are compared with the value; groups are searched depth
        /// first and never match themselves, and the first leaf found wins.
        /// </summary>
        private static OptionItem FindSelectedEnumOption(OptionItem item, string factValue)
        {
            if (item.Body == null)
            {
                return Equals(item.Value, factValue) ? item : null;
            }
            return item.Body.Select(subItem => FindSelectedEnumOption(subItem, factValue)).FirstOrDefault(found => found != null);
        }

        /// <summary>
        /// Gives the same visible text as GetFieldValues without changing anything, so it can build
        /// sort keys. Unlike GetFieldValues, an empty list returns "[]" as is, which
        /// IsSortFieldEmpty treats as empty, and attachments return their raw value.
        /// </summary>
        protected string GetVisibleFieldValue(CustomInstance instanceFull, GridViewField viewItem)
        {
            IList<CustomDynamicParam> dynamicParams = instanceFull?.DynamicParams ?? new List<CustomDynamicParam>();

            var dynamicParam = dynamicParams.FirstOrDefault(x => x.Id == viewItem.FieldId);
            if (dynamicParam == null)
            {
                return string.Empty;
            }

            switch (viewItem.FieldType)
            {
                case CustomFieldType.Enum:
                    if (!string.IsNullOrEmpty(dynamicParam.Value))
                    {
                        return GetVisibleValueForEnum(_l10NProvider, instanceFull?.CoId ?? viewItem.coId, viewItem, dynamicParam.Value);
                    }
                    break;
                case CustomFieldType.Reference:
                    if (!string.IsNullOrEmpty(dynamicParam.DefaultValue?.Name))
                    {
                        var visualValue = CustomFieldsHelper.RefVisualValueInDisplayFormat(_fieldsCache.GetFieldsBy(viewItem.RefCoId), viewItem.DisplayFormat,
                            dynamicParam.DefaultValueData, _coId, _l10NProvider);

                        return visualValue.Length > 0 ? visualValue : dynamicParam.DefaultValue?.Name;
                    }

                    break;
                case CustomFieldType.Date:
                    if (!string.IsNullOrEmpty(dynamicParam.Value))
                    {
                        return dynamicParam.Value.ToDateTime().ToString(viewItem.IsOnlyDate ? DateFormat : DateTimeFormat, CultureInfo.InvariantCulture);
                    }
                    break;
                case CustomFieldType.Boolean:
                    if (!string.IsNullOrEmpty(dynamicParam.Value))
                    {
                        return dynamicParam.Value.ToLower().Equals("true") ? "Yes" : "No";
                    }

                    break;
                case CustomFieldType.Float:
                    if (!string.IsNullOrEmpty(dynamicParam.Value))
                    {
                        return dynamicParam.Value.ToDouble().ToString("0.0####", CultureInfo.GetCultureInfo("en-GB"));
                    }
                    break;

                case CustomFieldType.ReferenceList:
                    if (dynamicParam.DefaultValues?.Count > 0)
                    {
                        var listOfValues = dynamicParam
                            .DefaultValuesData?
                            .Select(x => CustomFieldsHelper.RefVisualValueInDisplayFormat(_fieldsCache.GetFieldsBy(viewItem.RefCoId), viewItem.DisplayFormat, x, _coId, _l10NProvider))
                            .ToArray() ?? new string[0];

                        return listOfValues.Length == 0 ? string.Join(", ", dynamicParam.DefaultValues.Select(x => x.Name).ToArray()) : string.Join(", ", listOfValues);
                    }

                    break;
                case CustomFieldType.Signature:
                    return GetVisibleValueForSignature(dynamicParam.Value);
            }

            return dynamicParam.Value ?? string.Empty;
        }

        /// <summary>
        /// Sort view section items acording to specified direction.
        /// </summary>
        /// <param name="sections">List of view section items</param>
        /// <param name="sortCondition">Sort direction object</param>
        protected IList<GridViewSection> SortRecords(IList<GridViewSection> sections, SortCondition sortCondition)
        {
            // Without a sort, rows are ordered by instance id ascending. Each section is sorted on
            // its own, and the sections themselves are not reordered here. Items lists are
            // replaced on the section objects passed in.
            if (sortCondition == null || sortCondition.Direction == LayoutSortOrder.None)
            {
                foreach (GridViewSection section in sections)
                {
                    // Sorting by id
                    section.Items = section.Items.OrderBy(x => x.InstanceId).ToList();
                }
                return sections;
            }

            _lastSortDirection = (sortCondition.Direction == LayoutSortOrder.Asc) ? 1 : -1;
            // An unknown sort field falls back to String, which sorts with the string comparator.
            _lastSortFieldType = _fieldsCache.GetFieldsBy(_coId).FirstOrDefault(x => x.Id == sortCondition.Field.Id)?.FieldType ?? CustomFieldType.String;

            foreach (GridViewSection section in sections)
            {
                var sectionItems = section.Items.ToList();

                sectionItems.Sort(SortRule(_lastSortDirection, _lastSortFieldType));

                section.Items = sectionItems;
            }
            return sections;
        }

        private int _lastSortDirection = 1;
        private CustomFieldType _lastSortFieldType = CustomFieldType.String;

        /// <summary>
        /// Compares up to the first differing character: symbols sort before digits and digits
        /// before letters, and within a group characters are compared by code, so 'B' sorts before
        /// 'a'. Example: "a1" sorts before "aB". When one string is a prefix of the other, the
        /// shorter comes first; null comes first of all.
        /// </summary>
        private class StringComparator : Comparer<string>
        {
            private enum CharGroup { Symbols, Digits, Letters }

            public override int Compare(string s1, string s2)
            {
                if (ReferenceEquals(s1, s2)) return 0;
                if (s1 == null) return -1;
                if (s2 == null) return 1;

                var l1 = s1.Length;
                var l2 = s2.Length;
                var n = Math.Min(l1, l2);

                for (var i = 0; i < n; i++)
                {
                    var c1 = s1[i];
                    var c2 = s2[i];
                    if (c1 != c2)
                    {
                        var g1 = GetCharGroupPosition(c1);
                        var g2 = GetCharGroupPosition(c2);

                        if (g1 != g2)
                        {
                            return g1 - g2;
                        }

                        return c1 - c2;
                    }
                }

                return l1 - l2;
            }

            private static CharGroup GetCharGroupPosition(char ch)
            {
                if (char.IsDigit(ch)) return CharGroup.Digits;
                if (char.IsLetter(ch)) return CharGroup.Letters;

                return CharGroup.Symbols;
            }
        }
        private readonly IComparer<string> _stringOrderComparer = new StringComparator();

        /// <summary>
        /// Returns the comparison used to sort each section. For ascending order (direction 1), a
        /// row with an empty sort value comes before a row with a value, and for descending order
        /// (-1) it comes after. Two empty values fall through to the type comparison below.
        /// </summary>
        private Comparison<GridViewRow> SortRule(int direction, CustomFieldType fieldType)
        {
            return (a, b) =>
            {
                if (IsSortFieldEmpty(a.SortField, fieldType) && !IsSortFieldEmpty(b.SortField, fieldType))
                    return -direction;
                if (!IsSortFieldEmpty(a.SortField, fieldType) && IsSortFieldEmpty(b.SortField, fieldType))
                    return direction;

                // Every comparison is multiplied by direction, so the same comparison serves both
                // orders.
                switch (fieldType)
                {
                    // store as strings, sort as numbers
                    case CustomFieldType.Integer:
                    case CustomFieldType.Reference:
                    case CustomFieldType.Link:
                        return direction * (a.SortField.ToNumeric().CompareTo(b.SortField.ToNumeric()));
                    
                    // same as string, but `4` is still less than `14`
                    case CustomFieldType.Float:
                        // Values are shown with a point whatever the device's culture, and ToDouble
                        // reads them so; a value that does not parse is compared as 0.
                        return direction * a.SortField.ToDouble().CompareTo(b.SortField.ToDouble());

                    // stored as strings - sorted as dates
                    case CustomFieldType.Date:
                        return direction * (a.SortField.ToDateTime().CompareTo(b.SortField.ToDateTime()));

                    // string and enum have different semantic of sorting
                    default:
                        return direction * _stringOrderComparer.Compare(a.SortField, b.SortField);
                }
            };
        }

        /// <summary>
        /// For reference lists, "[]" also counts as empty, which matches the raw value
        /// GetVisibleFieldValue returns for an empty list.
        /// </summary>
        private static bool IsSortFieldEmpty(string sortField, CustomFieldType fieldType)
        {
            if (fieldType == CustomFieldType.ReferenceList)
                return "[]" == sortField || string.IsNullOrWhiteSpace(sortField);
            
            return string.IsNullOrWhiteSpace(sortField);
        }

        /// <summary>
        /// Prints all sections and fileds in these sections
        /// </summary>
        /// <param name="sectionItems"></param>
        /// <param name="viewId"></param>
        protected void PrintGridViewSection(IList<GridViewSection> sectionItems, int viewId)
        {
            // Each section is logged as one line of instance ids separated by spaces.
            Logger.Trace($"Start print {sectionItems.Count} sections");
            foreach (var sectionItem in sectionItems)
            {
                string printSectionItems = string.Empty;

                printSectionItems = sectionItem.Items.Aggregate(printSectionItems,
                    (current, row) => current + $" {row.InstanceId}");

                Logger.Trace($"View viewId='{viewId}, coId='{_coId}' => " +
                             $"Section='{sectionItem.Name}',  ids='{printSectionItems}'");
            }
        }

        /// <summary>
        /// Copies through a JSON round trip: null values are omitted, reference loops are ignored,
        /// and option items go through OptionItemWrapperConverter. Per-property errors are logged
        /// and skipped, so such a property is left at its default in the copy; any other failure is
        /// logged and rethrown. Null gives default.
        /// </summary>
        protected static T DeepCopy<T>(T item)
        {
            if (item == null) return default;

            try
            {
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    Converters = new List<JsonConverter>
                    {
                        new OptionItemWrapperConverter()
                    },
                    // logging serialization error to see which property is causing the error
                    Error = (sender, args) =>
                    {
                        Logger.Error($@"JSON serialization error for property {args.ErrorContext.Member}: {args.ErrorContext.Error.Message}");
                        args.ErrorContext.Handled = true;
                    }

                };

                return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(item, settings), settings);
            }
            catch (Exception e)
            {
                Logger.Error("DeepCopy failed: " + e.Message, e);
                throw;
            }
        }

        protected virtual void SyncNextCustomViewInstancesSync()
        {
            // Counts the records the stored view knows for the selected group, or for all groups,
            // against the rows in the grid.
            var instancesCountInView = GetInstanceView()?.ListGroups?.Where(x => !_selectedGroupId.HasValue || x.Id == _selectedGroupId)?.Sum(x => x.ListCustomInstance.Count) ?? 0;
            var instancesCountInGrid = ViewSections.Sum(x => x.Items.Count);

            // Example with a limit of 15 and 15 rows shown: a view knowing 45 records (45 >= 30)
            // needs no server call, while one knowing 20 fetches the next page. Offline never
            // fetches.
            if (instancesCountInView >= instancesCountInGrid + RecordsLimit || IsOffline) return;

            // Group 0 is sent when no group is selected.
            if (_instanceViewController.SyncNextInstancesOfViewFromServerByOffsetSync(_coId, _viewId, _conditions, _query, _selectedGroupId ?? 0).Status ==
                ResourceAccess.NotAvailable)
            {
                ShowViewLoadingError(_l10NProvider.GetStringFor("internet_not_available", "Internet is not available"));
            }
        }

        /// <summary>
        /// Syncs the first page and then the edited instances. Removing the synchronized section
        /// makes the following build recreate those rows from fresh data, while not-synchronized
        /// rows stay for CheckNotSyncSection to prune. With no internet, it shows the message and
        /// stops, but SyncCustomView still builds from local data.
        /// </summary>
        protected virtual void SyncCustomViewWithoutUpdateSync()
        {
            Logger.Trace("Start SyncCustomViewWithoutUpdateSync");
            var syncResult = _instanceViewController.SyncInstanceViewFromServerByOffsetSync(_coId, _viewId, _conditions, _query, RecordsLimit);

            if (syncResult.Status == ResourceAccess.NotAvailable)
            {
                ShowViewLoadingError(_l10NProvider.GetStringFor("internet_not_available", "Internet is not available"));
                return;
            }

            Logger.Trace($"Start SyncEditedInstancesBy {_coId}");
            syncResult = _periodicSyncWorker.SyncEditedInstancesBy(_coId, _viewId);

            GridViewSection synchronizedSection = ViewSections.FirstOrDefault(x => Equals(x.Name, _synchronizedSectionName));
            if (synchronizedSection != null)
            {
                ViewSections.Remove(synchronizedSection);
            }

            Logger.Trace($"End SyncEditedInstancesBy {_coId} with result: {syncResult.Status.GetDescription()}");
        }

        private void RecalculateAccess()
        {
            // Co1 builds its JS environment here, once per pass over all rows.
            if (IsCo1)
            {
                BuildJsEnvironment();
            }
            // Copies are iterated, so rows changed by another task during the pass do not break
            // the loop.
            foreach (GridViewRow row in ViewSections.ToList().SelectMany(section => section.Items.ToList()))
            {
                RecalculateAccess(row);
            }
        }

        /// <summary>
        /// The row's instance is loaded into JS first, so the update permission and every cell
        /// script are evaluated for this row. A cell shows the edit icon only when its base flag
        /// allows it, it is editable, and none of the fields it depends on is empty.
        /// </summary>
        private void RecalculateAccess(GridViewRow row)
        {
            SetInstanceToJsEnvironment(row);

            var hasPermissionForUpdate = HasPermissionForUpdate();
            foreach (var item in row.Fields.ToList().Where(item => CanDisplayEditIcon(item.FieldType)))
            {
                item.IsEditable = hasPermissionForUpdate && _js.CalculateFunction(item.CellEditScript);
                item.IsInlineEditing = item.IsEditable && IsInlineEditing(item.FieldType);
                item.DisplayEditIcon = item.DisplayEditIconBase && item.IsEditable && hasPermissionForUpdate && !IsLockByDependency(item, row);
            }
        }

        private void BuildJsEnvironment()
        {
            _js = BuildJsEnvironmentInBackground(_coId, _viewId);
            SetViewToJs(_coId, _viewId);
        }

        /// <summary>
        /// Only builds and returns an environment without touching _js, so BuildViewData can run it
        /// on another task. The UI and background presenters are wired in so scripts can open
        /// dialogs, forms and records.
        /// </summary>
        private IJsEnvironment BuildJsEnvironmentInBackground(int coId, int viewId)
        {
            var configuration = _jsEnvironmentBuilder
                .GetEmptyConfiguration()
                .SetCustomObjectId(coId)
                .SetCreatedViewId(viewId)
                .SetConfirm(_jsUiActionsPresenter.ConfirmFunc)
                .SetPrompt(_jsUiActionsPresenter.PromptFunc)
                .SetGetAccurateCoordinates(_jsUiActionsPresenter.GetAccurateCoordinatesFunc)
                .SetSignatureFunc(_jsUiActionsPresenter.SignatureFunc)
                .SetOpenListDialogFunc(_jsUiActionsPresenter.OpenListDialogFunc)
                .SetOpenPickRecordDialogFunc(_jsUiActionsPresenter.OpenPickRecordDialogFunc)
                .SetOpenFormAndWaitResultFunc(_jsUiActionsPresenter.OpenFormAndWaitResultFunc)
                .SetOpenRecord(_jsBgActionsPresenter.OpenRecord)
                .SetOnClientBack(_jsBgActionsPresenter.GoBack)
                .SetUiType("view");

            return _jsEnvironmentBuilder.Build(configuration);
        }

        /// <summary>
        /// Aliases are set only for an object and view that are found; the context is passed to
        /// _js, so _js must be built first.
        /// </summary>
        private void SetViewToJs(int coId, int viewId)
        {
            var viewContext = new JsViewWrapper();
            CustomObject customObject = _objectController.GetCustomObjectBy(coId);
            if (customObject != null)
            {
                viewContext.modelAlias = customObject.Alias;
            }

            CustomView customView = _viewController.GetEntryBy(coId, viewId);
            if (customView != null)
            {
                viewContext.alias = customView.Alias;
            }

            _js.SetView(viewContext);
        }

        private void SetInstanceToJsEnvironment(GridViewRow row)
        {
            if (row?.Fields == null)
            {
                Logger.Error($"Cannot set instance to JS environment: row or row.Fields is null. " +
                             $"InstanceId: {row?.InstanceId}, ObjectId: {row?.ObjectId}");
                return;
            }

            // The action name tells scripts whether the row is a new record or an existing one
            // being edited.
            _js.SetAction(IsInstanceNew(row) ? "create" : "edit");

            _js.SetInstance(row.ObjectId, row.InstanceId, row.ParentCoId, row.ParentCiId, row.Fields.Cast<IJsFieldData>().ToArray());
            _js.SetParent(row.ParentCoId, row.ParentCiId);
        }

        /// <summary>
        /// Any failure reading settings gives 1, so the Co1 paths are taken.
        /// </summary>
        protected float GetCoEngine()
        {
            try
            {
                return _remoteSettingsController.GetRemoteSettings().CoEngine;
            }
            catch (Exception)
            {
                return 1F;
            }
        }

        /// <summary>
        /// Under Co1 a new record has a negative id; under other engines it is one not yet
        /// inserted.
        /// </summary>
        private bool IsInstanceNew(GridViewRow row)
        {
            return !IsCo1 && !row.Inserted || IsCo1 && row.InstanceId < 0;
        }

        /// <summary>
        /// A cell is locked when any field it depends on is on the row and has an empty value;
        /// dependencies that are not on the row are ignored.
        /// </summary>
        private static bool IsLockByDependency(GridViewField item, GridViewRow row)
        {
            return item.DependentFrom.Select(id => row.Fields.FirstOrDefault(x => x.FieldId == id)).Any(dependentFrom => dependentFrom != null && string.IsNullOrEmpty(dependentFrom.Value));
        }

        /// <summary>
        /// Syncs once when no permissions are stored and returns whatever is there afterwards,
        /// which may still be empty.
        /// </summary>
        protected IList<CustomPermission> GetPermissionsBy(int coId)
        {
            var permissions = _permissionController.GetEntriesBy(coId);
            if (permissions.Count == 0)
            {
                _permissionController.SyncForCoBySync(coId);
                permissions = _permissionController.GetEntriesBy(coId);
            }
            return permissions;
        }

        /// <summary>
        /// Offline, the offline update permission is checked instead of the normal one.
        /// </summary>
        protected virtual bool HasPermissionForUpdate()
        {
            return HasPermissionByName(IsOffline
                ? PermissionNames.UpdateOffline.GetDescription()
                : PermissionNames.Update.GetDescription());
        }

        /// <summary>
        /// The rule is evaluated in _js, so the caller must have loaded the row's instance into it
        /// first.
        /// </summary>
        private bool HasPermissionByName(string name)
        {
            CustomPermission permission = _permissions.FirstOrDefault(x => x.Action == name);
            return permission == null || _js.CalculateFunction(permission.Rule);
        }

        /// <summary>
        /// Reads copies of the sections and their rows: a build may change them meanwhile (the view
        /// is left while its rows load).
        /// </summary>
        private void SetReadNotifiedAllViewedRows()
        {
            foreach (GridViewSection section in ViewSections.ToList())
            {
                SetReadNotifiedFor(GetNotifiedInstancesFor(section));
            }
        }

        /// <summary>
        /// The items are copied before filtering, so the returned sequence does not depend on later
        /// changes to the section.
        /// </summary>
        private static IEnumerable<GridViewRow> GetNotifiedInstancesFor(GridViewSection section)
        {
            return section.Items.ToList().Where(x => x.IsNotified);
        }

        private void SetReadNotifiedFor(IEnumerable<GridViewRow> notified)
        {
            foreach (GridViewRow row in notified)
            {
                _notificationController.SetReadNotifiedInstanceBy(row.ObjectId, row.ViewId, row.InstanceId);
            }
        }

        /// <summary>
        /// args.Value is the id of the changed field. For the edited row, dependent fields are
        /// cleared, edit rights are recomputed, values are stored and the instance is marked Edit
        /// before the screen is told. An unknown field id also forces a full redraw. The spinner is
        /// hidden even when the row is not found.
        /// </summary>
        private void OnFieldValueChangeEvent(object sender, IntEventArgs args)
        {
            foreach (GridViewSection section in ViewSections)
            {
                GridViewRow row = section.Items.FirstOrDefault(x => x.InstanceId == _editableCiId);
                if (row != null)
                {
                    GridViewField curField = row.Fields?.FirstOrDefault(x => x.FieldId == args.Value);
                    bool m_needRedraw = curField == null || NeedUpdateRow(curField);
                    ClearDependentFields(row, curField?.DependentFields ?? new List<int>());
                    RecalculateAccess(row);

                    UpdateGridSnapshot(row);
                    UpdateRow(row, m_needRedraw);
                    break;
                }
            }
            HideSpinner();
        }

        /// <summary>
        /// Stores every cell's value and visible value, and setting the Edit status is what later
        /// makes SendLastEditedRowIfNeed send the record.
        /// </summary>
        private void UpdateGridSnapshot(GridViewRow row)
        {
            var fields = new List<CustomFieldValueHolder>();
            row.Fields.ToList().ForEach(item =>
            {
                fields.Add(new CustomFieldValueHolder
                {
                    DynParamId = item.FieldId,
                    FieldValue = item.Value,
                    FieldVisibleValue = item.VisibleValue,
                    FieldType = item.FieldType
                });
            });
            _instanceController.SetCustomFieldsValues(row.ObjectId, row.InstanceId, fields);
            _instanceController.SetStates(row.ObjectId, row.InstanceId, CustomInstanceStatuses.Edit);
        }

        /// <summary>
        /// Values are blanked and the icon goes back to its base flag; the RecalculateAccess that
        /// follows in OnFieldValueChangeEvent refines it.
        /// </summary>
        private static void ClearDependentFields(GridViewRow row, IEnumerable<int> fieldIds)
        {
            foreach (var fieldId in fieldIds)
            {
                var field = row.Fields.FirstOrDefault(x => x.FieldId == fieldId);
                if (field != null)
                {
                    field.Value = string.Empty;
                    field.VisibleValue = string.Empty;
                    field.DisplayEditIcon = field.DisplayEditIconBase;
                }
            }
        }

        /// <summary>
        /// Changes to these types need a full row redraw; other types, such as inline-edited
        /// numbers and strings, are updated without one.
        /// </summary>
        private static bool NeedUpdateRow(GridViewField curField)
        {
            return curField.FieldType == CustomFieldType.ReferenceList ||
                   curField.FieldType == CustomFieldType.Reference ||
                   curField.FieldType == CustomFieldType.Boolean ||
                   curField.FieldType == CustomFieldType.Date ||
                   curField.FieldType == CustomFieldType.Enum ||
                   curField.FieldType == CustomFieldType.Attachments;
        }

        /// <summary>
        /// Handles finished sends for the current object only. A record that still appears in any
        /// view of the object is refreshed and, if its status moved it, placed in the other section
        /// and re-sorted. Otherwise its row is removed. Rows that are not displayed are ignored,
        /// and nothing is unlocked for them.
        /// </summary>
        private void OnSendCompleteEvent(object sender, CustomItemsIdsArgs args)
        {
            if (_coId != args.CoId)
            {
                return;
            }

            if (_editableCiId == args.ItemId)
            {
                _editableCiId = 0;
            }

            // Generation and section list are captured together, so a build started meanwhile
            // wins, and this handler's re-sorted list is then dropped.
            int buildGeneration = _buildGeneration;
            IList<GridViewSection> viewSections = ViewSections;
            GridViewRow row = null;
            foreach (GridViewSection section in viewSections)
            {
                row = section.Items.FirstOrDefault(x => x.InstanceId == args.ItemId);
                if (row != null)
                {
                    break;
                }
            }
            if (row == null)
            {
                return;
            }
            UnlockRecord(args.CoId, args.ItemId);
            if (_instanceViewController.GetInstancesFromViews(_coId).Contains(args.ItemId))
            {
                var recalculated = RecalculateRow(row);
                string targetSectionName = GetRowSectionIndex(recalculated.Status) == 1 ? _synchronizedSectionName : _notSynchronizedSectionName;
                // RecalculateRow returns the same row object, so this finds the section the row
                // sits in.
                GridViewSection currentSection = viewSections.FirstOrDefault(x => x.Items.Contains(recalculated));

                // When the status did not move the row, only that row is redrawn, without
                // re-sorting or raising the data-set event.
                if (currentSection != null && currentSection.Name.Equals(targetSectionName))
                {
                    UpdateRow(recalculated, true);
                    return;
                }

                currentSection?.Items.Remove(recalculated);

                GridViewSection targetSection = viewSections.FirstOrDefault(x => x.Name.Equals(targetSectionName));
                if (targetSection == null)
                {
                    targetSection = NewSection(targetSectionName);
                    viewSections.Add(targetSection);
                }
                // Inserted at the top, but the re-sort below decides the final place; without a
                // sort the rows end up in id order.
                targetSection.Items.Insert(0, recalculated);

                CustomView customView = GetView();
                CustomLayout layout = GetLayout(customView?.Layout?.Id ?? NullId);
                // Sections are ordered by Order so the not-synchronized section comes first, and a
                // section emptied by the move is dropped.
                var resortedSections = SortRecords(viewSections, layout?.ContentSort)
                    .OrderBy(x => x.Order)
                    .Where(x => x.Items.Count > 0)
                    .ToList();
                if (!TryCommitViewSections(resortedSections, buildGeneration))
                {
                    return;
                }
                RaiseDataSetChangedEvent();

                return;
            }

            foreach (GridViewSection section in viewSections)
            {
                // The row is removed from the first section holding it before the screen is told
                // to drop it.
                if (!section.Items.Remove(row)) continue;

                break;
            }
            RemoveRow(row);
        }

        /// <summary>
        /// Every section is created here, so names and Order stay paired: 0 for not synchronized, 1
        /// for everything else.
        /// </summary>
        protected GridViewSection NewSection(string name)
        {
            return new GridViewSection
            {
                Name = name,
                Order = name.Equals(_notSynchronizedSectionName) ? 0 : 1,
                Items = new List<GridViewRow>()
            };
        }

        /// <summary>
        /// Refreshes the grid row of an instance that was just synced with the stored instance data.
        /// Returns the source row untouched if the instance is gone.
        /// </summary>
        private GridViewRow RecalculateRow(GridViewRow row)
        {
            // The row is changed in place and the same object is returned, which
            // OnSendCompleteEvent relies on. Field values are refreshed from the stored instance,
            // then the sort key and flags. Edit rights are recomputed when the view is editable;
            // for engines other than Co1 with no JS environment yet, the view counts as editable.
            CustomInstance instanceFull = _instanceController.GetInstanceBy(row.ObjectId, row.InstanceId);
            if (instanceFull == null) return row;

            row.InstanceId = instanceFull.Id;
            row.Fields.ToList().ForEach(item => GetFieldValues(instanceFull, item));

            CustomView customView = GetView();
            CustomLayout layout = GetLayout(customView?.Layout?.Id ?? NullId);
            ICustomField sortField = layout?.ContentSort != null && layout.ContentSort.Direction != LayoutSortOrder.None
                ? _fieldsCache.GetFieldsBy(_coId).FirstOrDefault(x => x.Id == layout.ContentSort.Field.Id)
                : null;

            row.SortField = sortField != null ? GetVisibleFieldValue(instanceFull, new GridViewField(sortField, NullId)) : null;
            row.IsNotified = _notificationController.IsInstanceNotifiedBy(_coId, _viewId, instanceFull.Id);
            row.Status = GetRowStatus(instanceFull.Status);
            row.IsError = instanceFull.Status.Equals(CustomInstanceStatuses.RejectedbySystem);
            row.IsNoSync = instanceFull.LastSyncTime == 0
                           || instanceFull.Status.Equals(CustomInstanceStatuses.Edit)
                           || instanceFull.Status.Equals(CustomInstanceStatuses.RejectedbyUser);
            row.IsSubmitted = IsSubmitted(instanceFull, _submittedManager.GetLastSubmittedInstance());

            bool isEditable = customView?.IsEditable ?? true;
            if (!IsCo1)
            {
                isEditable = _js?.CalculateFunction(customView?.CellEditCondition ?? string.Empty) ?? true;
            }
            if (isEditable)
            {
                RecalculateAccess(row);
            }

            return row;
        }

        /// <summary>
        /// Sends only when there is an edited record, its stored instance has Edit status, and its
        /// row is displayed. isSync picks the blocking send, used from background tasks that must
        /// finish sending before syncing. The current JS environment goes along with the row.
        /// </summary>
        protected void SendLastEditedRowIfNeed(bool isSync)
        {
            if (_editableCiId == 0 || !Equals(_instanceController.GetInstanceBy(_coId, _editableCiId)?.Status, CustomInstanceStatuses.Edit))
            {
                return;
            }

            foreach (GridViewSection section in ViewSections)
            {
                var row = section.Items.FirstOrDefault(x => x.InstanceId == _editableCiId);
                if (row != null)
                {
                    if (isSync)
                    {
                        _sendOperation.SendRecordSync(row, _js);
                        return;
                    }
                    _sendOperation.SendRecord(row, _js);
                    return;
                }
            }
        }

        /// <summary>
        /// Locks the record on screen only while no build is running; a build in progress will show
        /// the row's state itself.
        /// </summary>
        private void OnSendInBgEditedRecords(object sender, CustomItemsIdsArgs args)
        {
            if (_isNetOperationComplete)
            {
                LockRecord(args.CoId, args.ItemId);
            }
        }

        #region Events

        private void RaiseDataLoadingErrorEvent()
        {
            DataLoadingErrorEvent?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseDataSetChangedEvent()
        {
            // Exceptions from screen handlers are logged and the spinner is hidden, so a failing
            // handler neither leaves the spinner on nor stops the build.
            if (DataSetChangedEvent == null) return;

            try
            {
                DataSetChangedEvent.Invoke(this, _viewId);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message + " " + e.StackTrace, e);
                HideSpinner();
            }
        }

        #endregion

        #region Timer

        /// <summary>
        /// One-shot timer: BuildViewData enables it after a failure, and each elapse starts one new
        /// build.
        /// </summary>
        private void InitReloadTryTimer(int interval)
        {
            _reloadTryTimer = new Timer
            {
                AutoReset = false,
                Interval = interval
            };
            _reloadTryTimer.Elapsed += ReloadView;
        }

        private void ReloadView(object sender, ElapsedEventArgs args)
        {
            // Runs with the default needRebuildActions, so a retried build always rebuilds the
            // toolbar actions, whatever the original request asked for.
            Task.Factory.StartNew(() => BuildViewData());
        }

        /// <summary>
        /// Initialize quick search timer with empty parameters. Before starting up make initialization with parameters.
        /// </summary>
        private void InitQuickSearchTimer()
        {
            // No Elapsed handler is attached here, so starting this timer before
            // ResetQuickSearchTimer raises nothing.
            _quickSearchTimer = new Timer();
        }

        /// <summary>
        /// Init process of quick search timer with parameters.
        /// </summary>
        /// <param name="interval">Time interval</param>
        private void ResetQuickSearchTimer(int interval)
        {
            // An interval of 0 is logged and the previous timer is kept. Otherwise the handler is
            // removed from the old timer, which is then replaced by a one-shot timer that fires
            // only after Start.
            if (interval == 0)
            {
                Logger.Error("Wrong initialization of Quick search timer - interval is 0");
                return;
            }

            _quickSearchTimer.Elapsed -= OnQuickSearchTimerElapsed;

            _quickSearchTimer = new Timer
            {
                AutoReset = false,
                Enabled = false,
                Interval = interval
            };
            _quickSearchTimer.Elapsed += OnQuickSearchTimerElapsed;
        }

        /// <summary>
        /// 0 means the search threshold has not been read yet; QuickSearchHint fills it lazily and
        /// ResetQuickSearchSettings sets it directly.
        /// </summary>
        protected int _charsCount;
        protected Timer _quickSearchTimer;

        /// <summary>
        /// Make order for re-building grid view after timeout event of `quick search` timer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void OnQuickSearchTimerElapsed(object sender, ElapsedEventArgs args)
        {
            Logger.Trace($"OnQuickSearchTimerElapsed: coId = {_coId}, " +
                         $"viewId = {_viewId}, conditions = {_conditions ?? string.Empty}");
            // Runs in the background, without a spinner or an action rebuild, for the same view,
            // so it is dropped while a build of that view is running.
            RequestToBuildViewDataWithModes(_coId, _viewId, _conditions, _options, false, true);
        }

        /// <summary>
        /// Reset quick search settings, re-init timer.
        /// </summary>
        protected void ResetQuickSearchSettings()
        {
            // The same source rule applies to both settings: the user's values when the remote
            // settings allow changes, else the remote ones. The delay is in seconds, so a delay of
            // 2 gives a 2000 ms timer.
            var settings = _remoteSettingsController.GetRemoteSettings();
            int delay = settings.AllowChangeSearchSettings ? _searchBehaviourSettings.InputDelayPerformSearch : settings.InputDelayPerformSearch;
            _charsCount = settings.AllowChangeSearchSettings
                ? _searchBehaviourSettings.NumberCharsPerformSearch
                : settings.NumberCharsPerformSearch;

            ResetQuickSearchTimer(delay * OneSecond);
            _query = string.Empty;
        }

        #endregion

        /// <summary>
        /// Forwards this presenter's screen delegates and the parent context to the actions
        /// presenter each time, then prepares the view-level toolbar actions for the current mode.
        /// </summary>
        private void ConstructViewActions()
        {
            _viewActionsPresenter.ShowLoadSpinner = ShowSpinner;
            _viewActionsPresenter.HideSpinner = HideSpinner;
            _viewActionsPresenter.ShowLockMessage = ShowErrorMessage;
            _viewActionsPresenter.ShowMessage = ShowMessage;
            _viewActionsPresenter.OpenForm = OpenForm;
            _viewActionsPresenter.OpenView = OpenView;
            _viewActionsPresenter.OpenMapView = OpenMapView;
            _viewActionsPresenter.OpenMapCo2View = OpenMapCo2View;
            _viewActionsPresenter.ParentCoId = _parentCoId;
            _viewActionsPresenter.ParentCiId = _parentCiId;
            _viewActionsPresenter.RelatedField = GetRelatedFieldFromRequestParams();
            _viewActionsPresenter.PrepareCustomViewActionsData(_coId, _viewId, _actionViewMode, CustomActionType.CoView);
        }

        private IJsFieldData GetRelatedFieldFromRequestParams()
        {
            // Returns null without a holder, without a positive field id or without form items;
            // otherwise the first form item for that field, which may still be null.
            if (_requestParamsHolder == null)
            {
                return null;
            }

            var fieldId = _requestParamsHolder.FieldId;
            IList<CustomObjectFormItem> formItems = _requestParamsHolder.FormItems;
            if (fieldId <= 0 || formItems == null || formItems.Count == 0)
            {
                return null;
            }

            return formItems.FirstOrDefault(item => item.FieldId == fieldId);
        }

        #endregion

        #region NullActions

        /// <summary>
        /// Empty handlers used as defaults for OpenForm and OpenMapView.
        /// </summary>
        private static void NullAction(int coId, int ciId, int viewId, CustomInstance instance)
        {
        }

        private static void NullAction(int arg1, int arg2, string arg3, string arg4, string arg5, int arg6, FormModes arg7)
        {
        }

        #endregion
    }
}
