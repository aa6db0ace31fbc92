/*
 * Drives a map screen for one custom object and map view. It reads map layers from a local store,
 * refreshes them from the portal when online, appends a layer built from locally held records, and
 * passes the result to view callbacks such as DrawAnnotations. Sync and update requests share one
 * busy flag, _curState: a request that arrives while other work runs goes into _nextActions, and
 * queued kinds of work pull the next item through StartNextAction when they finish.
 * SaveMapLayerToDB refreshes _currentMapView, which quick search and the record-access handler
 * both need, so neither acts before a first sync or update has stored a view. The class also
 * builds label-to-value maps for a record popup and runs a debounced, paged quick search on a
 * timer.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using Zenralix.Interfaces.Components.ApplicationSettings.Controllers;
using Zenralix.Interfaces.Components.CommonComponents;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Forms.Controllers;
using Zenralix.Interfaces.Components.Custom.Forms.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Controllers;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceMapViews.Models.Beans.Map;
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Beans;
using Zenralix.Interfaces.Components.Custom.InstanceQuickCaches.Resources;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Resources;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Workers.DataCachingWorkers;
using Zenralix.Interfaces.Presenters.MapPresenters;
using Zenralix.Interfaces.Presenters.MapPresenters.Beans;

namespace Zenralix.Implementations.Presenters.MapPresenters.Standard
{
    /// <summary>
    /// Keeps per-screen state (busy flag, action queue, current stored view, search paging), so one
    /// instance serves one map screen at a time.
    /// </summary>
    public class MapPresenterStandard : IMapPresenter
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<MapPresenterStandard>();
        private readonly ICustomInstanceController _customInstanceController;
        private readonly ICustomFieldController _customFieldController;
        private readonly ICustomViewController _customViewController;
        private readonly ICustomFormController _customFormController;
        private readonly ICustomAppearanceController _customAppearanceController;
        private readonly ICustomInstanceMapViewController _customInstanceMapViewController;
        private readonly IPresaveInstanceResource _presaveInstanceResource;
        private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
        /// <summary>
        /// Rebuilt for each form condition that GetVisibleForm evaluates; it holds the last
        /// environment built.
        /// </summary>
        private IJsEnvironment _js;
        private readonly IL10NProvider _l10NProvider;
        private readonly ILocationProvider _locationProvider;
        private readonly IInternetConnectionChecker _internetConnectionChecker;
        private readonly IRemoteSettingsController _remoteSettingsController;
        private readonly ICustomInstanceQuickCacheResource _quickCacheResource;
        private readonly IDataQuickCachingWorker _quickCachingWorker;
        private readonly ISearchBehaviourSettings _searchBehaviourSettings;
        /// <summary>
        /// Caches the map view id found for each custom object id. Only found ids are stored, so a
        /// CO without a map view is looked up again on every call.
        /// </summary>
        private readonly Dictionary<int, int> _mapViews;

        /// <summary>
        /// Pattern that stored values of Time fields are parsed with, including the zone offset;
        /// the two formats below are display formats without the offset.
        /// </summary>
        private const string DateTimeFormatLong = "yyyy-MM-dd HH:mm:ss zzz";
        private const string DateTimeFormatLongShow = "yyyy-MM-dd HH:mm:ss";
        private const string DateTimeFormatShort = "yyyy-MM-dd";
        /// <summary>
        /// A bounding corner coordinate within this distance of zero counts as zero; when all four
        /// do, no bounds are built.
        /// </summary>
        private const double Epsilon = 0.001;
        /// <summary>
        /// Upper limit on entries in the map built by GetInstanceFields.
        /// </summary>
        private const int ShowingElementsQuantity = 10;
        /// <summary>
        /// Number of fields shown when the chosen form has no layout aliases.
        /// </summary>
        private const int MaxFieldsPreviewCount = 5;
        /// <summary>
        /// Milliseconds per second; the search input delay from settings is given in seconds.
        /// </summary>
        private const int OneSecond = 1000;

        /// <summary>
        /// Page size for single-record syncs and quick-search pages; ResetQuickSearchSettings
        /// replaces it with the remote packet limit.
        /// </summary>
        private int InstancesPageLimit { get; set; } = 10;
        /// <summary>
        /// The constructor's ResetActions call replaces these defaults with logging stubs.
        /// </summary>
        public System.Action<string> ShowInfoToast { get; set; } = Zenralix.Interfaces.Presenters.Common.NullActions.ActionStub.NullAction;
        public System.Action StartLoading { get; set; } = Zenralix.Interfaces.Presenters.Common.NullActions.ActionStub.NullAction;
        public System.Action StopLoading { get; set; } = Zenralix.Interfaces.Presenters.Common.NullActions.ActionStub.NullAction;
        public System.Action StartSearchSpinner { get; set; } = Zenralix.Interfaces.Presenters.Common.NullActions.ActionStub.NullAction;
        public System.Action StopSearchSpinner { get; set; } = Zenralix.Interfaces.Presenters.Common.NullActions.ActionStub.NullAction;

        /// <summary>
        /// Stored view read back in SaveMapLayerToDB; quick search, point updates and access events
        /// take the CO id, view id, conditions, layers and groups from it.
        /// </summary>
        private CustomInstanceMapViewSorted? _currentMapView;
        private CustomForm? _form;
        /// <summary>
        /// Busy flag for queued map work: None means idle, and any other value sends new requests
        /// to _nextActions.
        /// </summary>
        private MapState _curState;
        /// <summary>
        /// Minimum query length for search; 0 means not yet loaded, and QuickSearchHint loads it
        /// lazily.
        /// </summary>
        private int _charsCount;
        private System.Timers.Timer _quickSearchTimer;
        private string? _query;
        /// <summary>
        /// Number of results the list already shows, used as the paging offset for the next search.
        /// </summary>
        private int _offset;
        /// <summary>
        /// Set while a page is being requested and left set when a page returns no points, which
        /// blocks more paging until a new first-page search clears it.
        /// </summary>
        private bool _requestNextPageInProgress;
        /// <summary>
        /// Pending map work, ordered; AddToNextActionsQueue decides what may be added and
        /// StartNextAction takes items off.
        /// </summary>
        private readonly Queue<UpdatingParams> _nextActions = new Queue<UpdatingParams>();
        /// <summary>
        /// Layer names from the last keystroke, passed to the search so results can be limited to
        /// what is shown.
        /// </summary>
        private IList<string> _visibleLayers = new List<string>();

        /// <summary>
        /// Stores the collaborators, creates a bare timer, installs stub callbacks with an idle
        /// state, and subscribes to record access changes.
        /// </summary>
        public MapPresenterStandard(
            ICustomInstanceController customInstanceController,
            ICustomFieldController customFieldController,
            ICustomViewController customViewController,
            ICustomFormController customFormController,
            ICustomAppearanceController customAppearanceController,
            ICustomInstanceMapViewController customInstanceMapViewController,
            IPresaveInstanceResource presaveInstanceResource,
            IJsEnvironmentBuilder jsEnvironmentBuilder,
            IL10NProvider l10NProvider,
            ILocationProvider locationProvider,
            IInternetConnectionChecker internetConnectionChecker,
            IRemoteSettingsController remoteSettingsController,
            ICustomInstanceQuickCacheResource quickCacheResource,
            IDataQuickCachingWorker quickCachingWorker,
            ISearchBehaviourSettings searchBehaviourSettings)
        {
            _customInstanceController = customInstanceController;
            _customFieldController = customFieldController;
            _customViewController = customViewController;
            _customFormController = customFormController;
            _customAppearanceController = customAppearanceController;
            _customInstanceMapViewController = customInstanceMapViewController;
            _presaveInstanceResource = presaveInstanceResource;
            _jsEnvironmentBuilder = jsEnvironmentBuilder;
            _l10NProvider = l10NProvider;
            _locationProvider = locationProvider;
            _internetConnectionChecker = internetConnectionChecker;
            _remoteSettingsController = remoteSettingsController;
            _quickCacheResource = quickCacheResource;
            _quickCachingWorker = quickCachingWorker;
            _searchBehaviourSettings = searchBehaviourSettings;
            _mapViews = new Dictionary<int, int>();

            // Creates the timer without an Elapsed handler; ResetQuickSearchSettings later swaps
            // in a configured one.
            InitQuickSearchTimer();

            // Puts every callback into a logging stub and the flag into None, so background tasks
            // can call callbacks before the view assigns its own.
            ResetActions();
            // Record access changes arrive here so points already drawn can be redrawn with new
            // statuses.
            _customInstanceController.ResourceItemAccessStatusChangeEvent += OnResourceItemAccessStatusChangeEvent;
        }

        /// <summary>
        /// Set from LastSyncTime each time a stored view is read; its ticks go to SetupTitle.
        /// </summary>
        public DateTime LastSyncDateTime { get; private set; }

        public string QuickSearchHint
        {
            get
            {
                // 0 marks the count as not loaded; when remote settings allow user changes, the
                // local search setting wins over the remote value.
                if (_charsCount == 0)
                {
                    var remoteSettings = _remoteSettingsController.GetRemoteSettings();
                    _charsCount = remoteSettings.AllowChangeSearchSettings
                        ? _searchBehaviourSettings.NumberCharsPerformSearch
                        : remoteSettings.NumberCharsPerformSearch;
                }

                // The localized text takes the count in place {0}; for example, a count of 3 reads
                // "Enter at least 3 characters to initiate search".
                return string.Format(_l10NProvider.GetStringFor("msg_for_initiate_search", "Enter at least {0} characters to initiate search"), _charsCount);
            }
        }
        public System.Action<IList<MapLayer>>? DrawAnnotations { get; set; }
        public System.Action<string, long>? SetupTitle { get; set; }
        public System.Action<IList<MapGroup>, int>? UpdateSearchResults { get; set; }
        public System.Func<IList<QuickCachingIdsData>>? GetVisibleInstances { get; set; }

        /// <summary>
        /// Returns the layers instead of drawing them and leaves the busy flag and queue alone. A
        /// missing view id is replaced by the first map view of the CO, and without one it throws a
        /// localized message. Portal sync errors are only logged, so the result falls back to what
        /// the local store holds, with refreshed statuses and the local record layer appended.
        /// </summary>
        public async Task<IList<MapLayer>> SyncAreaSync(int coId, int viewId, string conditions, string mapLayers,
            double neLat, double neLon, double swLat, double swLon)
        {
            if (viewId <= 0)
            {
                viewId = FindFirstVisibleMapViewId(coId);
            }

            if (viewId <= 0)
            {
                throw new Exception(_l10NProvider.GetStringFor("map_view_not_found_for_co", "Map view not found for CO"));
            }

            try
            {
                _customInstanceMapViewController.SyncMapSortedDiffSync(coId, viewId, conditions,
                    mapLayers);
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message + ' ' + exception.StackTrace, exception);
            }

            var localInstanceMapViews =
                _customInstanceMapViewController.GetLocalSortedBy(coId, viewId, conditions, mapLayers);
            var mapLayersSorted = new List<MapLayer>();
            if (localInstanceMapViews != null)
            {
                localInstanceMapViews.Groups.ToList().ForEach(group => mapLayersSorted.AddRange(group.Layers));
                LastSyncDateTime = localInstanceMapViews.LastSyncTime.ToDateTime();
            }
            // Point statuses are recomputed from local records before the local layer is added, so
            // the appended layer keeps its own statuses.
            mapLayersSorted = UpdateVisualStatuses(mapLayersSorted);
            var localLayer = GetLocalMapLayer(coId, viewId, mapLayersSorted);
            if (localLayer is not null)
            {
                mapLayersSorted.Add(localLayer);
            }
            
            return mapLayersSorted.ToList();
        }

        /// <summary>
        /// Synchronized locks on this instance, so the check and set of _curState below cannot
        /// interleave with other synchronized methods; the work itself runs on a pool task outside
        /// the lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SyncAreaWithPortal(int coId, int viewId, string conditions, string mapLayers,
            double neLat, double neLon, double swLat, double swLon)
        {
            // Loading is shown even when the request is only queued; the queued run calls
            // StartLoading again when it starts.
            StartLoading();
            if (_curState != MapState.None)
            {
                AddToNextActionsQueue(new UpdatingParams(MapState.PortalSync, coId, viewId, conditions, mapLayers,
                    neLat, neLon, swLat, swLon));
                return;
            }

            // Marks the presenter busy until this task calls StartNextAction.
            _curState = MapState.PortalSync;
            Task.Factory.StartNew(() =>
            {
                if (viewId <= 0)
                {
                    viewId = FindFirstVisibleMapViewId(coId);
                }

                // Without a map view the toast is shown and the queue still moves on, so later
                // requests are not stuck behind this one.
                if (viewId <= 0)
                {
                    ShowInfoToast?.Invoke(_l10NProvider.GetStringFor("map_view_not_found_for_co",
                        "Map view not found for CO"));
                    StopLoading();
                    StartNextAction();
                    return;
                }

                MapPointParams? neMapPointParams = null;
                MapPointParams? swMapPointParams = null;
                if (Math.Abs(neLat - 0) > Epsilon || Math.Abs(neLon - 0) > Epsilon || Math.Abs(swLat - 0) > Epsilon ||
                    Math.Abs(swLon - 0) > Epsilon)
                {
                    neMapPointParams = new MapPointParams(neLat, neLon);
                    swMapPointParams = new MapPointParams(swLat, swLon);
                }

                // Offline, the portal call is skipped but the stored layers below are still drawn.
                if (IsOffline())
                {
                    ShowInfoToast?.Invoke(_l10NProvider.GetStringFor("offline_mode_message", "You are in offline mode"));
                }
                else
                {
                    try
                    {
                        _customInstanceMapViewController.SyncMapSortedDiffSync(coId, viewId, conditions, mapLayers);
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(exception.Message + ' ' + exception.StackTrace, exception);
                    }
                }

                var localInstanceMapViews =
                    _customInstanceMapViewController.GetLocalSortedBy(coId, viewId, conditions, mapLayers);
                var mapLayersSorted = new List<MapLayer>();
                if (localInstanceMapViews != null)
                {
                    localInstanceMapViews.Groups.ToList().ForEach(group => mapLayersSorted.AddRange(group.Layers));
                    LastSyncDateTime = localInstanceMapViews.LastSyncTime.ToDateTime();
                }

                // Queued before StartNextAction at the end, so UpdateArea runs next and redraws
                // with statuses refreshed from local records, unless a sync is already queued;
                // this draw itself uses the statuses as stored.
                AddToNextActionsQueue(new UpdatingParams(MapState.UpdatingArea, coId, viewId, conditions, mapLayers));
                // Stores only the portal layers, without the local layer, and refreshes
                // _currentMapView.
                SaveMapLayerToDB(coId, viewId, conditions, mapLayers, mapLayersSorted);
                var localLayer = GetLocalMapLayer(coId, viewId, mapLayersSorted);
                if (localLayer is not null)
                {
                    mapLayersSorted.Add(localLayer);
                }
                DrawAnnotations(mapLayersSorted);
                SetupTitle?.Invoke(_l10NProvider.GetStringFor("map", "Map"), LastSyncDateTime.Ticks);
                StopLoading();
                StartNextAction();
            });
        }

        /// <summary>
        /// Takes over instead of queuing: it empties the queue, forces the flag to None and reloads
        /// search settings. The first stage draws stored layers, or a bounded fetch when nothing is
        /// stored; the second stage is FullBgSync, which syncs on its own task and redraws.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SyncAreaWithPortalTwoStages(int coId, int viewId, string conditions, string mapLayers,
            double neLat, double neLon, double swLat, double swLon)
        {
            Logger.Debug("Start SyncAreaWithPortalTwoStages");
            StartLoading();
            _nextActions.Clear();
            // Forcing None lets FullBgSync below start at once rather than queue behind work
            // already running.
            _curState = MapState.None;
            // Page size, minimum characters and the search timer are reloaded for each new screen.
            ResetQuickSearchSettings();

            Task.Factory.StartNew(() =>
            {
                if (viewId <= 0)
                {
                    viewId = FindFirstVisibleMapViewId(coId);
                }

                if (viewId <= 0)
                {
                    ShowInfoToast?.Invoke(_l10NProvider.GetStringFor("map_view_not_found_for_co",
                        "Map view not found for CO"));
                    // Only stops loading; this path does not pull from the queue.
                    StopLoading();
                    return;
                }

                MapPointParams? neMapPointParams = null;
                MapPointParams? swMapPointParams = null;
                if (Math.Abs(neLat - 0) > Epsilon || Math.Abs(neLon - 0) > Epsilon || Math.Abs(swLat - 0) > Epsilon ||
                    Math.Abs(swLon - 0) > Epsilon)
                {
                    // Widens the box by 20 spans on each side, clamped to valid ranges. For
                    // example, ne 10,20 and sw 9,19 have span 1,1, giving ne 30,40 and sw -11,-1;
                    // ne latitude 80 with sw 70 gives 80+200, clamped to 90.
                    neMapPointParams = new MapPointParams(CorrectLatitude(neLat + 20 * Math.Abs(swLat - neLat)),
                        CorrectLongitude(neLon + 20 * Math.Abs(swLon - neLon)));
                    swMapPointParams = new MapPointParams(CorrectLatitude(swLat - 20 * Math.Abs(swLat - neLat)),
                        CorrectLongitude(swLon - 20 * Math.Abs(swLon - neLon)));
                }

                // Offline only shows the toast; stored layers are still used, and FullBgSync skips
                // the network call itself.
                if (IsOffline())
                {
                    ShowInfoToast?.Invoke(_l10NProvider.GetStringFor("offline_mode_message", "You are in offline mode"));
                }

                var mapLayersSorted = new List<MapLayer>();
                // The first stage prefers stored layers; reading them also sets LastSyncDateTime
                // when a stored view exists.
                mapLayersSorted.AddRange(GetSavedPortalMapLayers(coId, viewId, conditions, mapLayers));

                // The widened bounds are fetched only when nothing is stored; a null result counts
                // as no groups.
                if (mapLayersSorted.Count == 0)
                {
                    var mapGroups = _customInstanceMapViewController.GetMapGroupsSync(coId, viewId, conditions,
                        mapLayers, neMapPointParams, swMapPointParams) ?? new List<MapGroup>();
                    foreach (var mapGroup in mapGroups)
                    {
                        mapLayersSorted.AddRange(mapGroup.Layers);
                    }
                }

                // Starts the second stage on its own task, so its redraw and the draw below are
                // not ordered against each other.
                FullBgSync(coId, viewId, conditions, mapLayers);
                var localLayer = GetLocalMapLayer(coId, viewId, mapLayersSorted);
                if (localLayer is not null)
                {
                    mapLayersSorted.Add(localLayer);
                }
                DrawAnnotations(mapLayersSorted);
                SetupTitle?.Invoke(_l10NProvider.GetStringFor("map", "Map"), LastSyncDateTime.Ticks);
                // Ends the first stage's loading state; FullBgSync calls StopLoading again when it
                // finishes.
                StopLoading();
                Logger.Debug("Stop SyncAreaWithPortalTwoStages");
            });
        }

        /// <summary>
        /// Redraws from stored layers only, without the network: statuses are refreshed from local
        /// records, the list is stored back, the local layer is appended, and the queue moves on.
        /// It is queued instead while other map work runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void UpdateArea(int coId, int viewId, string conditions, string mapLayers)
        {
            if (_curState != MapState.None)
            {
                AddToNextActionsQueue(new UpdatingParams(MapState.UpdatingArea, coId, viewId, conditions, mapLayers));
                return;
            }

            _curState = MapState.UpdatingArea;

            Task.Factory.StartNew(() =>
            {
                var mapLayersSorted = new List<MapLayer>();
                mapLayersSorted.AddRange(GetSavedPortalMapLayers(coId, viewId, conditions, mapLayers));
                // Must come before SaveMapLayerToDB so the stored view keeps the refreshed
                // statuses.
                mapLayersSorted = UpdateVisualStatuses(mapLayersSorted);
                SaveMapLayerToDB(coId, viewId, conditions, mapLayers, mapLayersSorted);
                var localLayer = GetLocalMapLayer(coId, viewId, mapLayersSorted);
                if (localLayer is not null)
                {
                    mapLayersSorted.Add(localLayer);
                }
                DrawAnnotations(mapLayersSorted);
                StartNextAction();
            });
        }

        /// <summary>
        /// Builds the popup's label-to-value map. The record is read locally or synced alone, the
        /// form from GetVisibleForm picks the field order, and the values are formatted per field
        /// type. It returns an empty map when the CO has no fields even after a field sync;
        /// exceptions from GetInstanceBy reach the caller.
        /// </summary>
        public async Task<Dictionary<string, string>> PrepareCustomInstanceDetails(int coId, int ciId)
        {
            var instance = GetInstanceBy(coId, ciId);
            // Must run before GetSortedFields, which reads the layout from _form.
            _form = GetVisibleForm(coId);
            var fields = GetFieldsFor(coId);
            if (fields == null)
            {
                return new Dictionary<string, string>();
            }

            var preparedFields = GetSortedFields(fields);
            return GetInstanceFields(preparedFields, instance);
        }

        public bool IsQuickLegendAllowed(int coId, int viewId)
        {
            // False when the view is not stored locally or has no quick legend set.
            var view = _customViewController.GetEntryBy(coId, viewId);
            return view?.QuickLegend ?? false;
        }

        /// <summary>
        /// The quick search is offered when the view searches on the map by fields or geo.
        /// </summary>
        public bool ShowQuickSearch(int coId, int viewId)
        {
            var view = _customViewController.GetEntryBy(coId, viewId);
            return view != null && view.SearchOnMap != SearchOnMapStates.Disabled;
        }

        /// <summary>
        /// For a positive record id it returns the stored position, unless there is none or it is
        /// 0,0 within float.Epsilon; in those cases, and for ids of 0 or below, it falls back to
        /// the device location.
        /// </summary>
        public GeoPoint? GetRecordCoordinates(int coId, int ciId)
        {
            if (ciId > 0)
            {
                var coords = GetRecordCoordinatesIfExist(coId, ciId);
                if (coords == null || Math.Abs(coords.Latitude) < float.Epsilon &&
                    Math.Abs(coords.Longitude) < float.Epsilon)
                {
                    return GetActualLocation();
                }

                return coords;
            }

            return GetActualLocation();
        }

        /// <summary>
        /// Nothing happens below the remote TrackingZoom; for example, with TrackingZoom 14, zoom
        /// 13 returns and zoom 14 proceeds.
        /// </summary>
        public void DownloadRecordsIfNeed(int zoom)
        {
            int trackingZoom = _remoteSettingsController.GetRemoteSettings().TrackingZoom;
            if (zoom < trackingZoom)
            {
                return;
            }

            // The view supplies the ids on screen; they are added to the quick cache before the
            // caching worker is asked to sync.
            var visibleInstances = GetVisibleInstances();
            if (visibleInstances.Count > 0)
            {
                _quickCacheResource.Add(visibleInstances);
                Logger.Debug("Start downloading records");
                _quickCachingWorker.SyncData();
            }
        }

        /// <summary>
        /// False only when offline with no local copy of the record, and then a toast explains why;
        /// online, a missing local copy still counts as available.
        /// </summary>
        public bool IsRecordAvailable(int coId, int ciId)
        {
            var localInstance = _customInstanceController.GetInstanceBy(coId, ciId);
            if (IsOffline() && localInstance == null)
            {
                ShowInfoToast?.Invoke(_l10NProvider.GetStringFor("no_locally_stored_data",
                    "There is no locally stored data. Please switch to online mode"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces every view callback with a stub that logs an error, so calls made while no view
        /// is attached go to the log, and drops queued work. Setting the flag to None does not stop
        /// a task that is already running.
        /// </summary>
        public void ResetActions()
        {
            ShowInfoToast = message => Logger.Error("Toast: " + message + " stub");
            StartLoading = () => Logger.Error("StartLoading stub");
            StopLoading = () => Logger.Error("StopLoading stub");
            DrawAnnotations = layers => Logger.Error("UpdateAnnotations stub");
            SetupTitle = (message, ticks) => { Logger.Error($"SetupTitle: {message} {ticks} stub"); };
            StartSearchSpinner = () => Logger.Error("StartSearchSpinner stub");
            StopSearchSpinner = () => Logger.Error("StopSearchSpinner stub");
            UpdateSearchResults = (groups, offset) => Logger.Error("UpdateSearchResults stub");
            GetVisibleInstances = () =>
            {
                Logger.Error("GetVisibleInstances stub");
                return new List<QuickCachingIdsData>();
            };
            _nextActions.Clear();
            _curState = MapState.None;
        }

        /// <summary>
        /// Looks only at the first presave entry with no parent CO and no parent record, ignoring
        /// entries that have a parent; true only when that entry's status is Unsaved.
        /// </summary>
        public bool IsRecordChanged(int coId, int ciId)
        {
            var hasUnsavedChanges = _presaveInstanceResource.Get(coId, ciId)
                .FirstOrDefault(x => x.ParentCoId == 0 && x.ParentCiId == 0);

            return hasUnsavedChanges is { Status: PresaveStatuses.Unsaved };
        }

        /// <summary>
        /// Each keystroke stops the pending timer, so only the last input within the delay starts a
        /// search. Queries shorter than _charsCount clear the search and stop the spinner; while
        /// _charsCount is still 0, every query passes.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void OnSymbolTyped(string query, IList<string> visibleLayers, int offset)
        {
            _quickSearchTimer.Stop();
            _visibleLayers = visibleLayers;
            if (query.Length < _charsCount)
            {
                _query = null;
                _offset = 0;
                StopSearchSpinner();
                return;
            }

            _query = query;
            _offset = offset;
            // A positive offset means the list asks for the next page, so the search runs at once
            // without the debounce.
            if (_offset > 0)
            {
                OnQuickSearchTimerElapsed(null, null);
            }
            else
            {
                // A new first-page search clears the paging block left by an earlier empty page.
                _requestNextPageInProgress = false;
                // Until ResetQuickSearchSettings has run, the timer has no Elapsed handler and
                // starting it starts no search.
                _quickSearchTimer.Start();
                StartSearchSpinner();
            }
        }

        /// <summary>
        /// Returns the cached id for the CO, else the id of the first entry whose ViewType is
        /// MapView in the order GetEntriesBy returns, else -1. Found ids stay cached for the
        /// presenter's lifetime, so a later change to that CO's views is not seen.
        /// </summary>
        private int FindFirstVisibleMapViewId(int coId)
        {
            var mapViewId = -1;
            if (_mapViews.ContainsKey(coId))
            {
                _mapViews.TryGetValue(coId, out mapViewId);
                return mapViewId;
            }

            var firstVisibleMapView = _customViewController.GetEntriesBy(coId)
                .FirstOrDefault(y => y.ViewType == CustomViewType.MapView);

            if (firstVisibleMapView != null)
            {
                mapViewId = firstVisibleMapView.Id;
            }

            if (mapViewId != -1)
            {
                _mapViews.Add(coId, mapViewId);
            }

            return mapViewId;
        }

        /// <summary>
        /// Returns the local record when it has dynamic params; otherwise it syncs just this
        /// record, using the page limit as packet size, and reads it again.
        /// </summary>
        private CustomInstance? GetInstanceBy(int coId, int ciId)
        {
            var instance = _customInstanceController.GetInstanceBy(coId, ciId);
            if (instance?.DynamicParams == null)
            {
                var ciIds = new List<int> {ciId};
                if (_customInstanceController.SyncInstancesForSync(ciIds, coId, InstancesPageLimit).Status ==
                    ResourceAccess.Available)
                {
                    instance = _customInstanceController.GetInstanceBy(coId, ciId);
                }
                else
                {
                    // Any sync status other than Available throws, with the record id after the
                    // localized message.
                    throw new Exception(_l10NProvider.GetStringFor("instance_not_found_id", "Instance not found, id:") +
                                        " " + ciId);
                }
            }

            return instance;
        }

        /// <summary>
        /// Returns the first form by Order whose script condition is true in a view-type
        /// environment built for that form. Forms with no condition are skipped; when none matches,
        /// it uses the first form in the order GetFormsFor returned, not the sorted order. It
        /// returns null only when the CO has no forms even after a sync.
        /// </summary>
        private CustomForm? GetVisibleForm(int coId)
        {
            var listOfForms = GetFormsFor(coId);
            if (listOfForms.Count <= 0)
            {
                return null;
            }

            foreach (var form in listOfForms.OrderBy(o => o.Order).ToList())
            {
                if (string.IsNullOrEmpty(form.ScriptCondition))
                {
                    continue;
                }

                var jsEnvContenxt = _jsEnvironmentBuilder.GetEmptyConfiguration()
                    .SetCustomObjectId(form.Id)
                    .SetUiType("view");

                // Each condition gets a freshly built environment, which is kept in _js.
                _js = _jsEnvironmentBuilder.Build(jsEnvContenxt);
                if (_js.CalculateFunction(form.ScriptCondition, false, false))
                {
                    return form;
                }
            }

            return listOfForms.FirstOrDefault();
        }

        /// <summary>
        /// An empty list starts one sync for the CO and a second read; that second read is returned
        /// as is, even if still empty.
        /// </summary>
        private IList<CustomForm> GetFormsFor(int coId)
        {
            var listOfForms = _customFormController.GetEntriesBy(coId);
            if (listOfForms.Count == 0)
            {
                _customFormController.SyncForCoBySync(coId, 0);
                listOfForms = _customFormController.GetEntriesBy(coId);
            }

            return listOfForms;
        }

        /// <summary>
        /// Here a null list, not an empty one, starts the field sync and a second read.
        /// </summary>
        private IList<ICustomField>? GetFieldsFor(int coId)
        {
            var list = _customFieldController.GetCustomFields(coId);
            if (list == null)
            {
                _customFieldController.SyncFieldsForSync(coId);
                list = _customFieldController.GetCustomFields(coId);
            }

            return list;
        }

        /// <summary>
        /// Chooses and orders the fields to show: the aliases in the form layout when it has any,
        /// otherwise the first MaxFieldsPreviewCount fields as listed.
        /// </summary>
        private IList<ICustomField> GetSortedFields(IList<ICustomField> fields)
        {
            var resultFields = new List<ICustomField>();
            var listOfAlias = new List<string>();
            if (_form?.Visualization?.Count > 0)
            {
                // Walks visualization rows, columns and field slots in layout order, collecting
                // each slot's alias.
                _form.Visualization.ToList().ForEach(visualization =>
                {
                    visualization.Columns.ToList().ForEach(column =>
                    {
                        column.Fields.ToList().ForEach(tab => { listOfAlias.Add(tab.Alias); });
                    });
                });
            }

            if (listOfAlias.Count > 0)
            {
                // Fields follow the layout order; a field whose alias is not in the layout is
                // dropped, and an alias listed twice adds its field twice.
                foreach (var alias in listOfAlias)
                {
                    resultFields.AddRange(fields.Where(field => field.Alias == alias));
                }
            }
            else
            {
                // The predicate is evaluated per item while resultFields grows, so once five
                // fields are added the rest are skipped; for example, eight fields give the first
                // five.
                foreach (var field in fields.Where(field => resultFields.Count != MaxFieldsPreviewCount))
                {
                    resultFields.Add(field);
                }
            }

            return resultFields;
        }

        /// <summary>
        /// Turns each field into a display string keyed by field Name and stops at
        /// ShowingElementsQuantity entries. Values missing from DynamicParams become empty strings;
        /// Dictionary.Add throws if two fields share a Name.
        /// </summary>
        private Dictionary<string, string> GetInstanceFields(IList<ICustomField> list, CustomInstance instance)
        {
            var result = new Dictionary<string, string>();
            foreach (var field in list)
            {
                if (result.Count == ShowingElementsQuantity)
                {
                    break;
                }

                var dynamicVal = instance.DynamicParams.FirstOrDefault(x => x.Id == field.Id);
                var str = dynamicVal?.Value ?? string.Empty;
                if (field.FieldType == CustomFieldType.Catalog)
                {
                    // Catalog fields show the name of the chosen catalog entry, or null when the
                    // record has no value for the field.
                    str = dynamicVal?.DefaultValue?.Name;
                }

                if (field.FieldType == CustomFieldType.Array)
                {
                    if (field is ICustomFieldArray subjectArray)
                    {
                        // Array fields show the Name of the option whose Id matches the stored
                        // value; integer arrays compare against "0" when the record has no value.
                        str = subjectArray.SubType == CustomFieldArrayType.Integer
                            ? subjectArray.Options?.FirstOrDefault(x => (x as CustomFieldArrayItemInteger)?.Id == (dynamicVal?.Value ?? "0"))?.Name
                            : subjectArray.Options.FirstOrDefault(x => (x as CustomFieldArrayItemString)?.Id == dynamicVal?.Value)?.Name;
                    }
                }

                if (field.FieldType == CustomFieldType.Bool)
                {
                    var boolValue = dynamicVal?.Value;
                    // Any non-null value other than "false" in any letter case reads Yes: "False"
                    // gives No, "1" gives Yes, and no value gives an empty string.
                    str = boolValue != null
                        ? boolValue.ToLower() == "false"
                            ? "No"
                            : "Yes"
                        : string.Empty;
                }

                if (field.FieldType == CustomFieldType.Time)
                {
                    if (field is ICustomFieldDateTime { } dateSubject)
                    {
                        // Date-only fields drop the time; others show date and time without the
                        // offset.
                        var tmpDisplayFormat = dateSubject.OnlyDate
                            ? DateTimeFormatShort
                            : DateTimeFormatLongShow;
                        try
                        {
                            var dateVal = dynamicVal?.Value;
                            // The stored string must match the long pattern with its zone offset;
                            // the parsed value is adjusted to the device's local time before
                            // formatting.
                            var dateValue = DateTime.ParseExact(dateVal, DateTimeFormatLong,
                                CultureInfo.InvariantCulture);
                            str = dateValue.ToString(tmpDisplayFormat, CultureInfo.InvariantCulture);
                        }
                        catch (Exception exception)
                        {
                            // On a parse failure, including a missing value, the error is logged
                            // and str keeps the value it already had.
                            Logger.Error(exception.Message + ' ' + exception.StackTrace, exception);
                        }
                    }
                }

                result.Add(field.Name, str);
            }

            return result;
        }

        private GeoPoint? GetRecordCoordinatesIfExist(int coId, int ciId)
        {
            var instance = _customInstanceController.GetInstanceBy(coId, ciId);
            return GetRecordCoordinatesIfExist(instance);
        }

        /// <summary>
        /// Reads the record's position from the fields with aliases sys_position_lat and
        /// sys_position_long of its CO; null when either field is not defined.
        /// </summary>
        private GeoPoint? GetRecordCoordinatesIfExist(CustomInstance? instance)
        {
            if (instance == null)
            {
                return null;
            }

            var latField = _customFieldController.GetModel().GetCustomFieldBy(instance.CoId, "sys_position_lat");
            var longField = _customFieldController.GetModel().GetCustomFieldBy(instance.CoId, "sys_position_long");
            if (latField == null || longField == null)
            {
                return null;
            }

            var latVal = instance.DynamicParams.FirstOrDefault(x => x.Id == latField.Id);
            var longVal = instance.DynamicParams.FirstOrDefault(x => x.Id == longField.Id);
            // Missing or empty values, or both exactly "0", count as no position; a "0" with a
            // non-zero partner is kept.
            if (latVal == null || longVal == null || string.IsNullOrEmpty(latVal.Value) ||
                string.IsNullOrEmpty(longVal.Value) || (latVal.Value == "0" && longVal.Value == "0"))
            {
                return null;
            }

            try
            {
                GeoPoint? geo = new GeoPoint
                {
                    Latitude = latVal.Value.ToDouble(),
                    Longitude = longVal.Value.ToDouble()
                };
                return geo;
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message + ' ' + exception.StackTrace, exception);
            }

            return null;
        }

        /// <summary>
        /// Never returns null: without a device fix it returns the point 0,0.
        /// </summary>
        private GeoPoint? GetActualLocation()
        {
            Logger.Debug("Get actual location");
            var actualLocation = _locationProvider.GetActualLocationPoint();
            return new GeoPoint()
            {
                Latitude = actualLocation?.Latitude ?? 0,
                Longitude = actualLocation?.Longitude ?? 0
            };
        }

        /// <summary>
        /// Stores the layers under this CO, view, conditions and layer set, then reads the stored
        /// view back into _currentMapView.
        /// </summary>
        private void SaveMapLayerToDB(int coId, int viewId, string conditions, string mapLayers, IList<MapLayer> layers)
        {
            _customInstanceMapViewController.UpdateLocalSorted(coId, viewId, conditions, mapLayers, layers);
            _currentMapView = _customInstanceMapViewController.GetLocalSortedBy(coId, viewId, conditions, mapLayers);
        }

        /// <summary>
        /// Flattens all groups of the stored view into one layer list and sets LastSyncDateTime;
        /// empty when nothing is stored.
        /// </summary>
        private IList<MapLayer> GetSavedPortalMapLayers(int coId, int viewId, string conditions,
            string mapLayers)
        {
            var localInstanceMapViews =
                _customInstanceMapViewController.GetLocalSortedBy(coId, viewId, conditions, mapLayers);
            if (localInstanceMapViews == null)
            {
                return new List<MapLayer>();
            }

            LastSyncDateTime = localInstanceMapViews.LastSyncTime.ToDateTime();
            var layers = new List<MapLayer>();
            localInstanceMapViews.Groups.ToList().ForEach(group => layers.AddRange(group.Layers));
            return layers;
        }

        /// <summary>
        /// Changes the points in place and returns the same list. Only Instances layers with points
        /// are touched; their ids are looked up in one batch of local instances for the layer's CO,
        /// and a point without a local instance is shown as Actual.
        /// </summary>
        private List<MapLayer> UpdateVisualStatuses(List<MapLayer> mapLayers)
        {
            foreach (var mapLayer in mapLayers)
            {
                if (mapLayer.Resource != MapLayerResource.Instances)
                {
                    continue;
                }

                if ((mapLayer.Points ?? new List<MapPoint>()).Count <= 0)
                {
                    continue;
                }

                var ids = mapLayer.Points?.Select(x => x.Id).ToList();
                var instances = _customInstanceController.GetModel().GetSpecifiedLocalInstances(ids, mapLayer.CoId);
                foreach (var point in mapLayer.Points ?? new List<MapPoint>())
                {
                    var instance = instances.FirstOrDefault(x => x.CiId == point.Id);
                    point.Status = instance == null ? MapPointStatus.Actual : GetVisualStatusForInstance(instance.CoId, instance.CiId, instance.Status);
                }
            }

            return mapLayers;
        }

        /// <summary>
        /// Refreshes only the point of one record in Instances layers of the given COs. The record
        /// is looked up in each such layer's CO, and the point may carry either the instance's Id
        /// or its InitialCiId; layers where the record is not stored locally are left alone.
        /// </summary>
        private List<MapLayer> UpdateVisualStatuses(List<MapLayer> mapLayers, IList<int> coIds, int ciId)
        {
            foreach (var mapLayer in mapLayers)
            {
                if (mapLayer.Resource != MapLayerResource.Instances || !coIds.Contains(mapLayer.CoId))
                {
                    continue;
                }

                var curInstance = _customInstanceController.GetInstanceBy(mapLayer.CoId, ciId);
                if (curInstance == null)
                {
                    continue;
                }

                var point = (mapLayer.Points ?? new List<MapPoint>()).FirstOrDefault(x =>
                    x.Id == curInstance.Id || x.Id == curInstance.InitialCiId);
                if (point != null)
                {
                    point.Status = GetVisualStatusForInstance(curInstance.CoId, curInstance.CiId, curInstance.Status);
                }
            }

            return mapLayers;
        }

        /// <summary>
        /// Builds an extra layer, styled by the view's appearance, from locally held records of the
        /// view that are not drawn yet. Returns null when the view, the appearance, the records or
        /// any qualifying point is missing.
        /// </summary>
        private MapLayer? GetLocalMapLayer(int coId, int viewId, IList<MapLayer> result)
        {
            var view = _customViewController.GetEntryBy(coId, viewId);
            if (view == null)
            {
                Logger.Debug($"View with coId '{coId}' and id '{viewId}' is null");
                return null;
            }

            var appearance =
                _customAppearanceController.GetEntryBy(coId, view.Appearance);
            if (appearance == null)
            {
                Logger.Debug($"Appearance with coId '{coId}' and id '{view.Appearance}' is null");
                return null;
            }

            var instances = _customInstanceController.GetSpecifiedInstances(coId, viewId);
            if (instances.Count == 0)
            {
                return null;
            }
            // Alias is the lowercased name with spaces turned into underscores, for example "Open
            // Jobs" becomes "open_jobs"; a missing color becomes black.
            var localLayer = new MapLayer
            {
                Name = appearance.Name,
                Color = appearance.Color ?? "#000000",
                Alias = appearance.Name.ToLower().Replace(" ", "_"),
                Checked = true,
                CoId = coId,
                Resource = MapLayerResource.Instances,
                Icon = appearance.PinIcon,
                Points = new List<MapPoint>()
            };

            foreach (var instance in instances)
            {
                // Records already drawn by any layer are skipped, so no record appears twice.
                if (result.FirstOrDefault(x => x.Points.Any(y => y.Id == instance.Id)) != null)
                {
                    continue;
                }

                // Records without a usable stored position cannot be placed and are skipped.
                var instanceGeoPoint = GetRecordCoordinatesIfExist(instance);
                if (instanceGeoPoint == null)
                {
                    continue;
                }

                // With portal layers present, a non-New record is added only if it synced after
                // the stored view; when _currentMapView is null the lifted comparison is false and
                // the record is skipped.
                if (result.Count != 0 && instance.Status != CustomInstanceStatuses.New)
                {
                    if (!(instance.LastSyncTime > _currentMapView?.LastSyncTime))
                    {
                        continue;
                    }
                }

                localLayer.Points.Add(new MapPoint
                {
                    Id = instance.Id,
                    Name = GetPointName(instance),
                    Status = GetVisualStatusForInstance(instance.CoId, instance.CiId, instance.Status),
                    Latitude = instanceGeoPoint.Latitude,
                    Longitude = instanceGeoPoint.Longitude
                });
            }

            if (localLayer.Points.Count <= 0)
            {
                return null;
            }

            return localLayer;
        }

        /// <summary>
        /// Maps record sync status to pin status: the three actual or new states show Actual,
        /// NewConflicted shows Conflicted, the two outdated states show Outdated, and any other
        /// status shows Error.
        /// </summary>
        private MapPointStatus GetVisualStatusForInstance(int coId, int ciId, CustomInstanceStatuses status)
        {
            switch (status)
            {
                case CustomInstanceStatuses.ActualActual:
                case CustomInstanceStatuses.Actual:
                case CustomInstanceStatuses.New: return MapPointStatus.Actual;
                case CustomInstanceStatuses.NewConflicted: return MapPointStatus.Conflicted;
                case CustomInstanceStatuses.ActualOutdated:
                case CustomInstanceStatuses.ActualActualOutdated: return MapPointStatus.Outdated;
                default: return MapPointStatus.Error;
            }
        }

        /// <summary>
        /// Uses the first non-empty value among String-type fields, in field-list order, as the pin
        /// name, and "no_name" when there is none.
        /// </summary>
        private string GetPointName(CustomInstance instance)
        {
            var fields = GetFieldsFor(instance.CoId)!.Where(x => x.FieldType == CustomFieldType.String).ToList();
            if (fields.Any())
            {
                foreach (var field in fields)
                {
                    var fieldValue = instance.DynamicParams.FirstOrDefault(x => x.Id == field.Id);
                    if (fieldValue != null && !string.IsNullOrEmpty(fieldValue.Value))
                    {
                        return fieldValue.Value;
                    }
                }
            }

            Logger.Debug("no_name point name for instance with coId = " +
                                 $"{instance.CoId} and ciId = {instance.CiId}");
            return "no_name";
        }


        /// <summary>
        /// Does nothing until a map view has been stored. When the record is on the map, its points
        /// are redrawn, and for positive ids a background portal sync is queued first.
        /// </summary>
        private void OnResourceItemAccessStatusChangeEvent(object? sender, StatusesResourceItemAccessEventArgs args)
        {
            if (_currentMapView != null)
            {
                var coIds = IsRecordPresentOnMap(args.Value.Id);
                if (coIds.Count > 0)
                {
                    Logger.Debug($"Update area for record with id {args.Value.Id}");
                    // If other work is running, the queued sync makes AddToNextActionsQueue drop
                    // the point update that follows, since a queued sync redraws everything; when
                    // idle, the point update starts at once and the sync runs after it.
                    if (args.Value.Id > 0)
                    {
                        AddToNextActionsQueue(new UpdatingParams(MapState.PortalBgSync, _currentMapView.CoId,
                            _currentMapView.ViewId,
                            _currentMapView.Conditions, _currentMapView.MapLayers, 0, 0, 0, 0));
                    }
                    // The record id arrives as a long and is narrowed to int for the point lookup.
                    UpdatePoints(coIds, (int) args.Value.Id);
                }
                else
                {
                    Logger.Debug($"Record with id {args.Value.Id} is not present on map");
                }

                return;
            }

            Logger.Debug("Current map view is null");
        }

        /// <summary>
        /// Returns the CO ids of Instances layers whose points include the record, one entry per
        /// matching layer, plus the view's own CO when its locally held records include it by CiId
        /// or InitialCiId. An empty list means the record is not on the map.
        /// </summary>
        private IList<int> IsRecordPresentOnMap(long ciId)
        {
            var coIds = new List<int>();
            foreach (var group in _currentMapView.Groups)
            {
                foreach (var layer in group.Layers)
                {
                    if (layer.Resource != MapLayerResource.Instances)
                    {
                        continue;
                    }

                    var coId = IsRecordPresentInLayerPoints(layer, (int) ciId);
                    if (coId > 0)
                    {
                        coIds.Add(coId);
                    }
                }
            }

            if (!coIds.Any(x => x == _currentMapView.CoId))
            {
                var ownInstances = _customInstanceController.GetSpecifiedInstances(_currentMapView.CoId, _currentMapView.ViewId);
                if (ownInstances.Any(x => x.CiId == ciId) ||
                    ownInstances.Any(x => x.InitialCiId == ciId))
                {
                    coIds.Add(_currentMapView.CoId);
                }
            }

            return coIds;
        }

        /// <summary>
        /// Matches a point by the raw id or by the local instance's Id or InitialCiId, and returns
        /// the layer's CO id on the first match, else -1.
        /// </summary>
        private int IsRecordPresentInLayerPoints(MapLayer layer, int ciId)
        {
            var curInstance = _customInstanceController.GetModel().GetLocalInstanceBy(layer.CoId, ciId);
            foreach (var point in layer.Points)
            {
                if (point.Id == ciId || (curInstance != null && (point.Id == curInstance.Id || point.Id == curInstance.InitialCiId)))
                {
                    return layer.CoId;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gated by the busy flag like UpdateArea; the task reads _currentMapView when it runs, so
        /// it uses the view stored at that moment.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void UpdatePoints(IList<int> coIds, int ciId)
        {
            if (_curState != MapState.None)
            {
                AddToNextActionsQueue(new UpdatingParams(MapState.UpdatePoints, coIds, ciId));
                return;
            }

            _curState = MapState.UpdatePoints;

            Task.Factory.StartNew(() =>
            {
                var mapLayersSorted = new List<MapLayer>();
                mapLayersSorted.AddRange(GetSavedPortalMapLayers(_currentMapView.CoId, _currentMapView.ViewId,
                    _currentMapView.Conditions, _currentMapView.MapLayers));
                // Refreshes only the changed record's points; other points keep their stored
                // statuses.
                mapLayersSorted = UpdateVisualStatuses(mapLayersSorted, coIds, ciId);
                SaveMapLayerToDB(_currentMapView.CoId, _currentMapView.ViewId, _currentMapView.Conditions,
                    _currentMapView.MapLayers, mapLayersSorted);
                var localLayer = GetLocalMapLayer(_currentMapView.CoId, _currentMapView.ViewId, mapLayersSorted);
                if (localLayer is not null)
                {
                    mapLayersSorted.Add(localLayer);
                }
                DrawAnnotations(mapLayersSorted);
                StartNextAction();
            });
        }

        private bool IsOffline()
        {
            return _internetConnectionChecker.RemoteHostStatus() == NetworkConnectionStatuses.Offline;
        }

        /// <summary>
        /// Clamps to the range -180 to 180; for example, 200 gives 180.
        /// </summary>
        private double CorrectLongitude(double longitude)
        {
            if (longitude < -180)
            {
                return -180;
            }

            if (longitude > 180)
            {
                return 180;
            }

            return longitude;
        }

        /// <summary>
        /// Clamps to the range -90 to 90; for example, -95 gives -90.
        /// </summary>
        private double CorrectLatitude(double latitude)
        {
            if (latitude < -90)
            {
                return -90;
            }

            if (latitude > 90)
            {
                return 90;
            }

            return latitude;
        }

        /// <summary>
        /// Full portal sync used as the second stage of the two-stage sync and from the queue.
        /// Offline it skips the portal call but still redraws from the store; without a map view
        /// the task ends without drawing and moves the queue on.
        /// </summary>
        private void FullBgSync(int coId, int viewId, string conditions, string mapLayers)
        {
            if (_curState != MapState.None)
            {
                AddToNextActionsQueue(new UpdatingParams(MapState.PortalBgSync, coId, viewId, conditions, mapLayers, 0, 0, 0, 0));
                return;
            }

            _curState = MapState.PortalBgSync;

            Task.Factory.StartNew(() =>
            {
                Logger.Debug("Start FullBGSync");
                if (viewId <= 0)
                {
                    viewId = FindFirstVisibleMapViewId(coId);
                }

                if (viewId <= 0)
                {
                    Logger.Debug("Unexpected stop FullBGSync");
                    StartNextAction();
                    return;
                }

                if (!IsOffline())
                {
                    try
                    {
                        _customInstanceMapViewController.SyncMapSortedDiffSync(coId, viewId, conditions,
                            mapLayers);
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(exception.Message + ' ' + exception.StackTrace, exception);
                    }
                }

                var localInstanceMapViews =
                    _customInstanceMapViewController.GetLocalSortedBy(coId, viewId, conditions, mapLayers);
                var mapLayersSorted = new List<MapLayer>();
                if (localInstanceMapViews != null)
                {
                    localInstanceMapViews.Groups.ToList().ForEach(group => mapLayersSorted.AddRange(group.Layers));
                    LastSyncDateTime = localInstanceMapViews.LastSyncTime.ToDateTime();
                }

                // Queues UpdatingArea so statuses are refreshed from local records after this
                // draw, which uses the statuses as stored.
                AddToNextActionsQueue(new UpdatingParams(MapState.UpdatingArea, coId, viewId, conditions, mapLayers));
                SaveMapLayerToDB(coId, viewId, conditions, mapLayers, mapLayersSorted);
                var localLayer = GetLocalMapLayer(coId, viewId, mapLayersSorted);
                if (localLayer is not null)
                {
                    mapLayersSorted.Add(localLayer);
                }
                DrawAnnotations(mapLayersSorted);
                SetupTitle?.Invoke(_l10NProvider.GetStringFor("map", "Map"), LastSyncDateTime.Ticks);
                Logger.Debug("Stop Full BG Sync");
                StopLoading();
                StartNextAction();
            });
        }

        /// <summary>
        /// Once a portal sync is queued, every new action is dropped. PortalSync, PortalBgSync and
        /// UpdatingArea clear the queue and replace it; UpdatePoints is dropped when UpdatingArea
        /// or an UpdatePoints for the same record is queued. Example: [UpdatePoints 7] plus
        /// UpdatingArea gives [UpdatingArea]; adding PortalBgSync then gives [PortalBgSync];
        /// anything added after that is dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void AddToNextActionsQueue(UpdatingParams action)
        {
            Logger.Debug("Try add next action " + action.State.GetDescription());
            if (_nextActions.FirstOrDefault(x => (x.State == MapState.PortalBgSync) || (x.State == MapState.PortalSync)) != null)
            {
                Logger.Debug("Synchronizing is already present in the Queue");
                return;
            }

            if (action.State == MapState.PortalSync || action.State == MapState.PortalBgSync ||
                action.State == MapState.UpdatingArea)
            {
                Logger.Debug("Clear the Queue");
                _nextActions.Clear();
            }
            else
            {
                if (_nextActions.FirstOrDefault(x => x.State == MapState.UpdatingArea) != null)
                {
                    Logger.Debug("UpdatingArea is already present in the Queue");
                    return;
                }

                if (_nextActions.FirstOrDefault(x => x.State == MapState.UpdatePoints && x.CiId == action.CiId) != null)
                {
                    Logger.Debug("This action is already present in the Queue");
                    return;
                }
            }

            _nextActions.Enqueue(action);
        }

        /// <summary>
        /// Synchronized so a dequeue cannot interleave with an enqueue from another thread; returns
        /// null when the queue is empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private UpdatingParams? GetNextActionFromQueue()
        {
            if (_nextActions.Count > 0)
            {
                var action = _nextActions.Dequeue();
                Logger.Debug("Get next action " + action.State.GetDescription());
                return action;
            }

            Logger.Debug("The Queue is Empty");
            return null;
        }

        /// <summary>
        /// Frees the busy flag before dispatching, so the dispatched method starts at once instead
        /// of queuing itself again; with an empty queue it only frees the flag.
        /// </summary>
        private void StartNextAction()
        {
            Logger.Debug("Try start next action");
            var action = GetNextActionFromQueue();
            _curState = MapState.None;
            if (action == null)
            {
                return;
            }

            switch (action.State)
            {
                case MapState.PortalSync:
                    SyncAreaWithPortal(action.CoId, action.ViewId, action.Conditions, action.MapLayers,
                        action.NeLat, action.NeLon, action.SwLat, action.SwLon);
                    break;
                case MapState.PortalBgSync:
                    FullBgSync(action.CoId, action.ViewId, action.Conditions, action.MapLayers);
                    break;
                case MapState.UpdatingArea:
                    UpdateArea(action.CoId, action.ViewId, action.Conditions, action.MapLayers);
                    break;
                case MapState.UpdatePoints:
                    UpdatePoints(action.CoIds, action.CiId);
                    break;
            }
        }

        private void InitQuickSearchTimer()
        {
            _quickSearchTimer = new System.Timers.Timer();
        }

        /// <summary>
        /// Swaps in a one-shot timer with the given interval in milliseconds; the handler is
        /// detached from the old timer first, so only the new one starts searches.
        /// </summary>
        private void ResetQuickSearchTimer(int interval)
        {
            _quickSearchTimer.Elapsed -= OnQuickSearchTimerElapsed;
            _quickSearchTimer = new System.Timers.Timer
            {
                AutoReset = false,
                Enabled = false,
                Interval = interval
            };
            _quickSearchTimer.Elapsed += OnQuickSearchTimerElapsed;
        }

        /// <summary>
        /// Runs the search on a pool task, so the timer thread, or the OnSymbolTyped caller asking
        /// for a page, returns at once.
        /// </summary>
        private void OnQuickSearchTimerElapsed(object? sender, ElapsedEventArgs? args)
        {
            Task.Run(() =>
            {
                OnQuickSearchTimerElapsedSync();
            });
        }

        private void OnQuickSearchTimerElapsedSync()
        {
            // _currentMapView supplies the CO, view and groups the search needs, so nothing can
            // run before the first stored view.
            if (_currentMapView == null)
            {
                Logger.Error("Current map view is null, quick search is impossible");
                return;
            }

            if (IsOffline())
            {
                ShowInfoToast?.Invoke(_l10NProvider.GetStringFor("cant_finish_search_offline",
                    "You are currently offline. Search can’t be done"));
            }
            else if (!_requestNextPageInProgress && _offset % InstancesPageLimit == 0)
            {
                // A page is requested only when no request is pending and the offset is a whole
                // number of pages; with page size 10, offset 20 searches, while offset 25 means
                // the last page was partial and nothing is requested.
                _requestNextPageInProgress = true;
                var result = _customInstanceMapViewController.SearchOnMap(_currentMapView.CoId, _currentMapView.ViewId,
                    _currentMapView.Conditions, _currentMapView.MapLayers, _query, InstancesPageLimit, _offset,
                    _currentMapView.Groups, _visibleLayers) ?? new List<MapGroup>();
                // A result with no points leaves the flag set, which blocks further pages. With
                // page size 10: offset 0 and 10 points clears the flag and shows the page; offset
                // 10 and no points sets the flag and shows nothing new.
                _requestNextPageInProgress = !result.Any(x => x.Layers.Any(y => y.Points.Count > 0));
                // The first page is always shown, even empty, so an old list is replaced.
                if (!_requestNextPageInProgress || _offset == 0)
                {
                    UpdateSearchResults(result, _offset);
                }
            }

            // The spinner stops on every path, including offline and skipped pages.
            StopSearchSpinner();
        }

        /// <summary>
        /// Reloads page size, minimum characters and input delay; when remote settings allow user
        /// changes, the local search settings win. For example, a delay of 2 gives a 2000 ms timer.
        /// </summary>
        private void ResetQuickSearchSettings()
        {
            var remoteSettings = _remoteSettingsController.GetRemoteSettings();
            InstancesPageLimit = remoteSettings.CoLimitRecordsForSinglePacket;

            var inputDelayPerformSearch = remoteSettings.AllowChangeSearchSettings
                ? _searchBehaviourSettings.InputDelayPerformSearch
                : remoteSettings.InputDelayPerformSearch;
            _charsCount = remoteSettings.AllowChangeSearchSettings
                ? _searchBehaviourSettings.NumberCharsPerformSearch
                : remoteSettings.NumberCharsPerformSearch;
            ResetQuickSearchTimer(inputDelayPerformSearch * OneSecond);
            // Starts from an empty query; OnSymbolTyped sets the real one.
            _query = string.Empty;
        }
    }
}
