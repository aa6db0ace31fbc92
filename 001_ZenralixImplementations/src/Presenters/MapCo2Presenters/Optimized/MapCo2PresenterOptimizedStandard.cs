/*
 * Drives a map screen. Loading reads a cached GeoJSON string for a view or for a record, then
 * builds a GeoJson wrapper, a JS environment, the filtered action lists and the legend. Results go
 * to the UI through settable Action delegates. Tap, long-press and drag handlers change the
 * wrapper's selection, target and points, re-send the serialized feature collection, and then run
 * the "map_draw_mc" action. Drawing tools (point, line, snapping) are offered only in draw mode,
 * which needs draw enabled and a positive embedded object id. The handlers read _geoJson, _js and
 * _actions as the latest LoadSync set them, so a load must have completed first.
 */
using GeoJson.Net;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;

using Newtonsoft.Json;

using Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.MapViewCaches;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.MapCo2Presenters;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ResourceAccess = Zenralix.Interfaces.Components.Globals.Statuses.ResourceAccess;

namespace Zenralix.Implementations.Presenters.MapCo2Presenters.Optimized
{
    public class MapCo2PresenterOptimizedStandard : IMapCo2PresenterOptimized
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<MapCo2PresenterOptimizedStandard>();
        /// <summary>
        /// Keys read from each feature's properties to place it in the legend. A feature whose
        /// group value equals DefaultKey, and which has no matching group, is listed directly in
        /// its section.
        /// </summary>
        private const string SectionKey = "section";
        private const string GroupKey = "group";
        private const string DefaultKey = "default";

        private readonly IMapViewCacheController _mapViewCacheController;
        private readonly ICustomViewController _viewController;
        private readonly ICustomActionController _actionController;
        private readonly IGeoJsonCreator _geoJsonCreator;
        private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
        /// <summary>
        /// Rebuilt on every load in BuildJsEnvironment. It evaluates action conditions and client
        /// scripts, and it supplies the completion value that holds ui_params.
        /// </summary>
        private IJsEnvironment _js;
        private readonly IJsUiActionsPresenter _jsUiActionsPresenter;
        private readonly IJsBgActionsPresenter _jsBgActionsPresenter;
        private readonly IL10NProvider _l10NProvider;
        private readonly IServerTimeProviderReadOnly _serverTimeProvider;
        private readonly IActionExecutionLogicFactory _actionExecutionLogicFactory;

        /// <summary>
        /// Ids captured by LoadSync. Cache writes, the JS configuration and action parameters reuse
        /// them, and a positive _embeddedCoId is one of the two conditions for draw mode.
        /// </summary>
        private int _coId;
        private int _viewId;
        private int _embeddedCoId;
        private int _recordId;
        /// <summary>
        /// Created per load from the cached string. It holds the feature collection, the selected
        /// feature and vertex, the target feature and the last touch coordinates, and every handler
        /// works through it.
        /// </summary>
        private IGeoJson _geoJson;
        /// <summary>
        /// Holds only OnTapFeature and OnLongTapFeature actions with a non-empty condition, highest
        /// Order first. It stays null until SetupActions runs.
        /// </summary>
        private IList<CustomAction> _actions;
        /// <summary>
        /// Holds every action of the object, unfiltered, and is searched by alias for the draw
        /// action. It starts empty, so ExecuteMapDrawAction only logs a warning before a load.
        /// </summary>
        private IList<CustomAction> _modelActions = new List<CustomAction>();
        private AppearanceOptions _appearanceOptions;
        /// <summary>
        /// The tool toggles keep these two flags from both being true: turning on the line tool
        /// clears the point flag, and turning on the point tool while the line tool is on turns the
        /// line tool off.
        /// </summary>
        private bool _drawLineTool;
        private bool _drawPointTool;
        /// <summary>
        /// Cleared and refilled from the feature collection on every load by BuildGeoObjects.
        /// </summary>
        private readonly IList<GeoObject> _geoObjects = new List<GeoObject>();
        /// <summary>
        /// This is the user's snapping toggle. It has an effect only when SnappingConfigured is
        /// true; see PushSnappingState.
        /// </summary>
        private bool _snappingTool = true;
        /// <summary>
        /// Collects the tapped points of the line being drawn. Its Id is reused as the feature id,
        /// so each new tap replaces the same line feature instead of adding another one.
        /// </summary>
        private readonly ILineAppender _lineAppender = new LineAppender();

        /// <summary>
        /// The defaults are no-ops, so the presenter can run before the view assigns handlers. The
        /// ?.Invoke calls also tolerate a handler that was set to null.
        /// </summary>
        public Action<string, bool> DrawGeoJsonRaw { get; set; } = (_, _) => { };
        public Action<BoundingBox> ShowInitialPosition { get; set; } = _ => { };
        public Action<string, string?, bool> UpdateTitle { get; set; } = (_, _, _) => { };
        public Action<IList<GeoLegendSection>> DrawLegend { get; set; } = _ => { };
        public Action<string> StartLoading { get; set; } = _ => { };
        public Action StopLoading { get; set; } = () => { };
        public Action<string> ShowError { get; set; } = _ => { };
        public Action<string> ShowInfo { get; set; } = _ => { };
        public Action<Coordinates, IList<MapActionItemContext>> ShowPopup { get; set; } = (_, _) => { };
        public Action<int, int, int, CustomInstance, bool> OpenFormPopup { get; set; } = (_, _, _, _, _) => { };
        public Action<int, int, int, CustomInstance> OpenForm { get; set; } = (_, _, _, _) => { };
        public Action<int, int, string?> OpenView { get; set; } = (_, _, _) => { };
        public Action<int, int, string?, string?, string?, int, FormModes> OpenMapView { get; set; } = (_, _, _, _, _, _, _) => { };
        public Action<AppearanceOptions> ApplyAppearanceOptions { get; set; } = _ => { };
        public Action<IList<IList<HoverToolsItem>>> BuildHoverTools { get; set; } = _ => { };
        public Action<double, double> ShowLineDrawingCursor { get; set; } = (_, _) => { };
        public Action HideLineDrawingCursor { get; set; } = () => { };
        public Action<bool> SetSnappingEnabled { get; set; } = _ => { };
        public Action<string> SelectMapFeature { get; set; } = _ => { };
        public Action DeselectMapFeature { get; set; } = () => { };
        public Action GoBack { get; set; } = () => { };
        public Action CancelCurrentAction { get; set; } = () => { };

        public bool InDrawingMode => _drawPointTool || _drawLineTool;

        /// <summary>
        /// In draw mode the menu is allowed only while no feature is targeted. Outside draw mode,
        /// and before any load, it is always allowed.
        /// </summary>
        public bool CanShowContextMenu
        {
            get
            {
                if (IsMapDraw())
                {
                    return _geoJson?.TargetFeatureId == null;
                }
                return true;
            }
        }

        /// <summary>
        /// This is true when no appearance options are loaded yet or when they leave Snapping
        /// unset.
        /// </summary>
        private bool SnappingConfigured => _appearanceOptions?.Snapping ?? true;

        public MapCo2PresenterOptimizedStandard(
            IMapViewCacheController mapViewCacheController,
            ICustomViewController viewController,
            ICustomActionController actionController,
            IJsEnvironmentBuilder jsEnvironmentBuilder,
            IJsUiActionsPresenter jsUiActionsPresenter,
            IJsBgActionsPresenter jsBgActionsPresenter,
            IGeoJsonCreator geoJsonCreator,
            IL10NProvider l10NProvider,
            IServerTimeProviderReadOnly serverTimeProvider,
            IActionExecutionLogicFactory actionExecutionLogicFactory)
        {
            _mapViewCacheController = mapViewCacheController;
            _viewController = viewController;
            _actionController = actionController;
            _jsEnvironmentBuilder = jsEnvironmentBuilder;
            _jsUiActionsPresenter = jsUiActionsPresenter;
            _jsBgActionsPresenter = jsBgActionsPresenter;
            _geoJsonCreator = geoJsonCreator;
            _l10NProvider = l10NProvider;
            _serverTimeProvider = serverTimeProvider;
            _actionExecutionLogicFactory = actionExecutionLogicFactory;
        }

        /// <summary>
        /// Shows the loading state and a placeholder title, and clears any selection from the
        /// previous map. It then starts LoadSync on a task that is not awaited, so LoadSync's
        /// callbacks may fire on another thread. Load returns before the map is ready.
        /// </summary>
        public void Load(int coId, int viewId, int embeddedCoId, int recordId, int parentFormId)
        {
            StartLoading?.Invoke(_l10NProvider.GetStringFor("loading", "Loading..."));
            UpdateTitle?.Invoke(_l10NProvider.GetStringFor("loading", "Loading..."), string.Empty, false);
            DeselectCurrentFeature();

            Task.Factory.StartNew(() => LoadSync(coId, viewId, embeddedCoId, recordId, parentFormId));
        }

        /// <summary>
        /// Handles a tap on a feature. In drawing mode the feature id is ignored and the tap
        /// becomes a map-coordinate tap. Tapping the already selected feature deselects it.
        /// Otherwise the touch point is stored and the feature selected. Outside draw mode, the
        /// first OnTapFeature action whose condition is true runs; actions are checked in
        /// descending Order.
        /// </summary>
        public void HandleTap(string id, Coordinates coordinates)
        {
            Logger.Debug($"HandleTap: id={id}, coords={coordinates}");

            if (InDrawingMode)
            {
                HandleTap(coordinates);
                return;
            }

            if (id == _geoJson.SelectedFeatureId)
            {
                DeselectCurrentFeature();
                return;
            }

            _geoJson.TouchCoordinates = coordinates;
            _geoJson.SelectFeature(id);

            if (IsMapDraw())
            {
                SelectMapFeature?.Invoke(id);
                BuildDrawingTools();
            }

            if (!IsMapDraw())
            {
                var action = _actions.FirstOrDefault(x => IsValid(x, CustomActionType.OnTapFeature));
                if (action is not null)
                {
                    // The returned task is not awaited. ExecuteMapActionSync reports its own
                    // errors and stops the loading indicator.
                    ExecuteMapAction(action);
                }
            }
        }

        /// <summary>
        /// Stores the touch point, then makes the feature both the target and the selection, so any
        /// chosen action sees it. Every long-tap action whose condition passes becomes a popup
        /// entry, and the popup is skipped when none pass.
        /// </summary>
        public void HandleLongPress(string id, Coordinates coordinates)
        {
            _geoJson.TouchCoordinates = coordinates;
            _geoJson.SetTargetFeature(id);
            _geoJson.SelectFeature(id);

            var context = _actions.Where(x => IsValid(x, CustomActionType.OnLongTapFeature))
                .Select(x => new MapActionItemContext(x.Id, GetLocalizedActionName(x), actionId =>
                {
                    ExecuteMapAction(actionId);
                }))
                .ToList();
            if (context.Count > 0)
            {
                ShowPopup?.Invoke(coordinates, context);
            }
        }

        /// <summary>
        /// Moving a point replaces the feature's coordinates with the single dropped position. The
        /// map is redrawn locally before the draw action runs, and StopLoading runs once that
        /// action's task ends, whether it succeeded or failed.
        /// </summary>
        public void HandleDragEnd(string id, Coordinates coordinates)
        {
            if (_geoJson is null || string.IsNullOrEmpty(id) || !CanExecuteMapDrawAction(id))
            {
                return;
            }
            StartLoading?.Invoke(_l10NProvider.GetStringFor("loading", "Loading..."));
            _geoJson.SetTargetFeature(id);
            _geoJson.UpdatePoints(id, new List<Coordinates> { coordinates });
            EmitCurrentGeoJson();
            ExecuteMapDrawAction().ContinueWith(_ => StopLoading?.Invoke());
        }

        /// <summary>
        /// Vertex and midpoint handles share one index space: vertices take even numbers and
        /// midpoints odd ones. For example, vertex 2 becomes 4, and midpoint 2 (between vertices 2
        /// and 3) becomes 5 in HandleLineMidpointTap. A negative index becomes -1, which selects
        /// the whole feature.
        /// </summary>
        public void HandleLineVertexTap(string featureId, int vertexIndex, Coordinates coordinates)
        {
            if (_geoJson is null)
            {
                return;
            }
            ApplyHandleTapSelection(featureId, vertexIndex < 0 ? -1 : vertexIndex * 2, coordinates);
        }

        public void HandleLineMidpointTap(string featureId, int midpointIndex, Coordinates coordinates)
        {
            if (_geoJson is null)
            {
                return;
            }
            ApplyHandleTapSelection(featureId, midpointIndex < 0 ? -1 : midpointIndex * 2 + 1, coordinates);
        }

        /// <summary>
        /// A value of -1 selects the whole feature; any other value selects that interleaved
        /// handle. The toolbar is rebuilt either way, because the delete tool is enabled only for
        /// whole-feature selection.
        /// </summary>
        private void ApplyHandleTapSelection(string featureId, int vertexIndex, Coordinates coordinates)
        {
            if (vertexIndex < 0)
            {
                _geoJson.SelectFeature(featureId);
            }
            else
            {
                _geoJson.SelectFeatureVertex(vertexIndex, coordinates);
            }
            BuildDrawingTools();
        }

        /// <summary>
        /// Handles a dragged vertex. The current coordinates are copied into a new list, only the
        /// dragged position is replaced, and the whole list is passed to UpdatePoints. Out-of-range
        /// indexes and geometries other than LineString or Polygon are ignored, with no redraw.
        /// </summary>
        public void HandleLineVertexDragEnd(string featureId, int vertexIndex, Coordinates coordinates)
        {
            if (_geoJson is null || string.IsNullOrEmpty(featureId) || !CanExecuteMapDrawAction(featureId))
            {
                return;
            }
            var feature = _geoJson.GeoJsonObj.Features.FirstOrDefault(f => f.Id?.ToString() == featureId);
            if (feature is null)
            {
                return;
            }
            IList<Coordinates> updatedCoords;
            if (feature.Geometry is LineString line)
            {
                if (vertexIndex < 0 || vertexIndex >= line.Coordinates.Count)
                {
                    return;
                }
                updatedCoords = line.Coordinates
                    .Select(p => new Coordinates(p.Latitude, p.Longitude))
                    .ToList();
                updatedCoords[vertexIndex] = coordinates;
            }
            else if (feature.Geometry is Polygon poly)
            {
                // Only the outer ring is edited. The ring repeats its first position at the end,
                // so the closing position is excluded from the valid range. For example, a square
                // stored as 5 positions accepts indexes 0 to 3.
                var ring = poly.Coordinates[0];
                int uniqueCount = ring.Coordinates.Count - 1;
                if (vertexIndex < 0 || vertexIndex >= uniqueCount)
                {
                    return;
                }
                updatedCoords = ring.Coordinates
                    .Select(p => new Coordinates(p.Latitude, p.Longitude))
                    .ToList();
                updatedCoords[vertexIndex] = coordinates;
                // Moving the first vertex also moves the closing position, which keeps the ring
                // closed. With 5 positions, indexes 0 and 4 both take the new coordinates.
                if (vertexIndex == 0)
                {
                    updatedCoords[updatedCoords.Count - 1] = coordinates;
                }
            }
            else
            {
                return;
            }
            StartLoading?.Invoke(_l10NProvider.GetStringFor("loading", "Loading..."));
            _geoJson.SetTargetFeature(featureId);
            _geoJson.UpdatePoints(featureId, updatedCoords);
            EmitCurrentGeoJson();
            ExecuteMapDrawAction().ContinueWith(_ => StopLoading?.Invoke());
        }

        /// <summary>
        /// The caller sends the complete new coordinate list, including the inserted point. Lists
        /// with fewer than two points are rejected because they cannot form a line.
        /// </summary>
        public void HandleLineMidpointDragEnd(string featureId, IList<Coordinates> newCoords)
        {
            if (_geoJson is null || string.IsNullOrEmpty(featureId) || newCoords is null || newCoords.Count < 2)
            {
                return;
            }
            if (!CanExecuteMapDrawAction(featureId))
            {
                return;
            }
            StartLoading?.Invoke(_l10NProvider.GetStringFor("loading", "Loading..."));
            _geoJson.SetTargetFeature(featureId);
            _geoJson.UpdatePoints(featureId, newCoords);
            EmitCurrentGeoJson();
            ExecuteMapDrawAction().ContinueWith(_ => StopLoading?.Invoke());
        }

        /// <summary>
        /// Handles a tap on the map background. The point tool adds a point feature, the line tool
        /// adds a vertex to the current line, and with neither tool active the tap clears the
        /// selection.
        /// </summary>
        public void HandleTap(Coordinates coordinates)
        {
            if (_drawPointTool)
            {
                AddNewDrawingPoint(coordinates);
                return;
            }

            if (_drawLineTool)
            {
                AddNewDrawingLinePoint(coordinates);
                return;
            }

            DeselectCurrentFeature();
        }

        /// <summary>
        /// Resets the drawing tools and the line in progress first, so a reload never continues a
        /// line begun on the previous map. The ids are stored before the cache is read.
        /// </summary>
        private void LoadSync(int coId, int viewId, int embeddedCoId, int recordId, int parentFormId)
        {
            _drawPointTool = false;
            _drawLineTool = false;
            _lineAppender.Reset();
            HideLineDrawingCursor?.Invoke();
            try
            {
                _coId = coId;
                _viewId = viewId;
                _embeddedCoId = embeddedCoId;
                _recordId = recordId;

                var cacheResult = recordId > 0
                    ? _mapViewCacheController.GetCacheByRecord(coId, viewId, recordId, embeddedCoId)
                    : _mapViewCacheController.GetCache(coId, viewId);

                // Only Success and CantBePerformedRemotelyButInApp go on to parse the cache. Every
                // other status is logged and ends the load, and all but CantBePerformedInApp also
                // show the error. The finally block still stops loading.
                if (cacheResult.Status != ResourceAccess.Success
                    && cacheResult.Status != ResourceAccess.CantBePerformedRemotelyButInApp)
                {
                    Logger.Error($"Cache load failed: {cacheResult.ErrorMessage}");
                    if (cacheResult.Status != ResourceAccess.CantBePerformedInApp)
                    {
                        ShowError?.Invoke(cacheResult.ErrorMessage);
                    }
                    return;
                }

                var currentView = GetView(coId, viewId);
                BuildAndUpdateTitle(currentView);

                if (!string.IsNullOrEmpty(cacheResult.Result))
                {
                    // The raw string is drawn before it is parsed so the map appears early. This
                    // is the only call that passes true; every later redraw passes false.
                    DrawGeoJsonRaw?.Invoke(cacheResult.Result, true);
                }
                else
                {
                    Logger.Warn("Cache result is empty");
                    ShowInfo?.Invoke("No map data available");
                }

                // The wrapper gets three callbacks: UpdateCache for redraws, RebuildCache for
                // persisting, and OnFeatureHighlighted. It must exist before BuildJsEnvironment
                // fills the JS context with it, and before IsMapDraw can report draw mode.
                _geoJson = _geoJsonCreator.Create(cacheResult.Result, coId, currentView, embeddedCoId, recordId, parentFormId, UpdateCache, RebuildCache, OnFeatureHighlighted);
                BuildJsEnvironment();
                SetupActions();
                _appearanceOptions = _geoJson.AppearanceOptions;
                ApplyAppearanceOptions?.Invoke(_appearanceOptions);

                var geoJsonObj = _geoJson.GeoJsonObj;
                var legendSections = BuildLegendSections(geoJsonObj);
                DrawLegend?.Invoke(legendSections);

                _geoObjects.Clear();
                BuildGeoObjects(geoJsonObj);

                if (IsMapDraw())
                {
                    PushSnappingState();
                    BuildDrawingTools();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error in LoadSync: " + e.Message + " " + e.StackTrace, e);
                ShowError?.Invoke($"Error loading map: {e.Message}");
            }
            finally
            {
                StopLoading?.Invoke();
            }
        }

        /// <summary>
        /// Reads the view from local storage. If it is missing, the object's views are synced and
        /// read once more, and the result can still be null.
        /// </summary>
        private CustomView GetView(int coId, int viewId)
        {
            var currentView = _viewController.GetEntryBy(coId, viewId);
            if (currentView is not null)
            {
                return currentView;
            }
            _viewController.SyncForCoBySync(coId, 0);
            return _viewController.GetEntryBy(coId, viewId);
        }

        private void BuildAndUpdateTitle(CustomView currentView)
        {
            // A negative sync time is clamped to 0 before it is formatted against the server's
            // current time.
            var cacheTime = _mapViewCacheController.GetCacheSyncTime(_viewId);
            if (cacheTime < 0)
            {
                cacheTime = 0;
            }
            var lastSync = cacheTime.ToLastSyncDateFormat(_serverTimeProvider.CurrentTime);
            // A missing view falls back to the localized word for map.
            string mapName = currentView?.Name ?? _l10NProvider.GetStringFor("map", "Map");
            UpdateTitle?.Invoke(mapName, lastSync, true);
        }

        /// <summary>
        /// Passes the UI and background presenters' dialogs, pickers and navigation into the script
        /// engine, so condition and action scripts can interact with the user. The map data is then
        /// placed into the new context.
        /// </summary>
        private void BuildJsEnvironment()
        {
            var configuration = _jsEnvironmentBuilder.GetEmptyConfiguration()
                .SetCustomObjectId(_coId)
                .SetCreatedViewId(_viewId)
                .SetAlert(_jsUiActionsPresenter.AlertAction)
                .SetConfirm(_jsUiActionsPresenter.ConfirmFunc)
                .SetPrompt(_jsUiActionsPresenter.PromptFunc)
                .SetGetAccurateCoordinates(_jsUiActionsPresenter.GetAccurateCoordinatesFunc)
                .SetQrBarcodeScannerFunc(_jsUiActionsPresenter.QrBarcodeScannerFunc)
                .SetSignatureFunc(_jsUiActionsPresenter.SignatureFunc)
                .SetOpenListDialogFunc(_jsUiActionsPresenter.OpenListDialogFunc)
                .SetOpenPickRecordDialogFunc(_jsUiActionsPresenter.OpenPickRecordDialogFunc)
                .SetOpenFormAndWaitResultFunc(_jsUiActionsPresenter.OpenFormAndWaitResultFunc)
                .SetOpenRecord(_jsBgActionsPresenter.OpenRecord)
                .SetOnClientBack(_jsBgActionsPresenter.GoBack)
                .SetUiType("map");

            _js = _jsEnvironmentBuilder.Build(configuration);
            _geoJson.FillContext(_js);
        }

        private void SetupActions()
        {
            // An empty local list triggers a sync and one reread for the object.
            var actions = _actionController.GetEntriesBy(_coId);
            if (actions.Count == 0)
            {
                _actionController.SyncForCoBySync(_coId, 0);
                actions = _actionController.GetEntriesBy(_coId);
            }

            // Actions with an empty Condition are left out of the tap lists, even though
            // CalculateScript would treat an empty condition as true.
            _actions = actions.Where(x => x.ActionType == CustomActionType.OnTapFeature || x.ActionType == CustomActionType.OnLongTapFeature)
                .Where(x => !string.IsNullOrEmpty(x.Condition))
                .OrderByDescending(x => x.Order)
                .ToList();

            _modelActions = actions;
        }

        /// <summary>
        /// Builds legend sections structure from parsed feature collection.
        /// Filters out hidden sections/groups, preserves server order, sorts names alphabetically.
        /// </summary>
        private static List<GeoLegendSection> BuildLegendSections(IGeoJsonObjReadOnly geoJsonObj)
        {
            // Sections keep their incoming order; they are filtered but not sorted. If no visible
            // section remains, a placeholder built from an empty dictionary is added, so groups
            // and features still have a section to match against.
            var sections = FilterAndSort(geoJsonObj.Sections?.Select(s => new GeoLegendSection(s)),
                s => !s.Hidden);
            if (!sections.Any())
            {
                sections.Add(new GeoLegendSection(new Dictionary<string, object>()));
            }

            // Groups are sorted with StringOrderComparer. A group attaches only to a section with
            // an equal Id, and groups with no matching section are dropped.
            var groups = FilterAndSort(geoJsonObj.Groups?.Select(g => new GeoLegendGroup(g)),
                g => !g.Hidden, g => g.Name);
            foreach (var group in groups)
            {
                var parent = sections.FirstOrDefault(s => Equals(s.Id, group.Section));
                parent?.Groups.Add(group);
            }

            foreach (var feature in geoJsonObj.Features ?? Enumerable.Empty<Feature>())
            {
                var sectionId = GetPropertyValue(feature.Properties, SectionKey);
                var parentSection = sections.FirstOrDefault(s => Equals(s.Id, sectionId));
                if (parentSection is null)
                {
                    continue;
                }

                var groupId = GetPropertyValue(feature.Properties, GroupKey);
                // A feature becomes its own legend entry only when its group value is exactly
                // "default" and the section has no group with that id. It is placed among the
                // groups in name order.
                if (!parentSection.Groups.Any(g => Equals(g.Id, groupId)) && Equals(groupId, DefaultKey))
                {
                    var featureItem = new GeoLegendItem(feature);
                    if (!featureItem.Hidden)
                    {
                        InsertSorted(parentSection.Groups, featureItem, x => x.Name);
                    }
                }
            }

            // The final pass drops hidden sections and sections whose entries are all hidden, so
            // an empty placeholder section is removed as well.
            return sections
                .Where(s => !s.Hidden && s.Groups.Any(g => !g.Hidden))
                .ToList();
        }

        /// <summary>
        /// Shared by group sorting and by InsertSorted, so groups and feature entries follow the
        /// same name order.
        /// </summary>
        private static readonly IComparer<string> StringOrderComparer = new StringComparator();

        private class StringComparator : IComparer<string>
        {
            private enum CharGroup
            {
                Symbols = 0,
                Digits = 1,
                Letters = 2
            }

            /// <summary>
            /// Null, empty or whitespace strings come first. The first differing character decides
            /// the result: symbols before digits before letters. Digits are compared as characters,
            /// so "10" sorts before "9". For letters of different case the difference is reversed,
            /// so any lowercase ASCII letter precedes any uppercase one; for example 'z' precedes
            /// 'A'. If one string is a prefix of the other, the shorter one comes first.
            /// </summary>
            public int Compare(string s1, string s2)
            {
                if (ReferenceEquals(s1, s2))
                {
                    return 0;
                }
                if (string.IsNullOrWhiteSpace(s1))
                {
                    return -1;
                }
                if (string.IsNullOrWhiteSpace(s2))
                {
                    return 1;
                }
                var len1 = s1.Length;
                var len2 = s2.Length;
                var minLen = Math.Min(len1, len2);
                for (var i = 0; i < minLen; i++)
                {
                    var ch1 = s1[i];
                    var ch2 = s2[i];
                    if (ch1 != ch2)
                    {
                        var group1 = GetCharGroupPosition(ch1);
                        var group2 = GetCharGroupPosition(ch2);
                        if (group1 != group2)
                        {
                            return group1 - group2;
                        }
                        var upper1 = char.IsUpper(ch1);
                        var upper2 = char.IsUpper(ch2);
                        if (group1 == CharGroup.Letters && upper1 != upper2)
                        {
                            // This reverses the subtraction. For 'a' against 'B' it returns 66 -
                            // 97 = -31, so 'a' sorts first.
                            return ch2 - ch1;
                        }
                        return ch1 - ch2;
                    }
                }
                return len1 - len2;
            }

            private static CharGroup GetCharGroupPosition(char ch)
            {
                return char.IsDigit(ch)
                    ? CharGroup.Digits
                    : char.IsLetter(ch)
                        ? CharGroup.Letters
                        : CharGroup.Symbols;
            }
        }

        /// <summary>
        /// Filters and optionally sorts a sequence of items in a specified order.
        /// </summary>
        private static List<T> FilterAndSort<T>(IEnumerable<T> items,
            Func<T, bool> filter, Func<T, string> nameSelector = null) where T : class
        {
            // A null sequence gives an empty list. Without a selector the filtered items keep
            // their order, and OrderBy is stable, so items with equal names also keep their
            // relative order.
            var result = items?.Where(filter) ?? new List<T>();
            if (nameSelector != null)
            {
                result = result.OrderBy(nameSelector, StringOrderComparer);
            }
            return result.ToList();
        }

        private static string GetPropertyValue(IDictionary<string, object> properties, string key)
        {
            // Returns an empty string both for a missing key and for a null value, so features
            // with neither a section nor a group can only match ids that compare equal to an empty
            // string.
            return properties.TryGetValue(key, out var value)
                ? value?.ToString() ?? string.Empty
                : string.Empty;
        }

        /// <summary>
        /// Inserts an item into a list maintaining alphabetical order by name.
        /// </summary>
        private static void InsertSorted<T>(IList<T> list, T item, Func<T, string> nameSelector)
        {
            // Scans forward past every item that sorts strictly before the new one. For example,
            // inserting "b" into ["a", "c"] lands at index 1. An item with an equal name goes
            // before the existing one.
            var insertIndex = 0;
            while (insertIndex < list.Count
                && StringOrderComparer.Compare(nameSelector(item), nameSelector(list[insertIndex])) > 0)
            {
                insertIndex++;
            }
            list.Insert(insertIndex, item);
        }

        /// <summary>
        /// Callback from JS when features are modified (add/delete/change).
        /// Redraws legend from updated GeoDocument.
        /// </summary>
        private bool UpdateCache(IGeoJsonObjReadOnly geoJsonObj)
        {
            // Redraws the legend and the map from the modified collection, but does not persist
            // it; RebuildCache does that.
            DrawLegend?.Invoke(BuildLegendSections(geoJsonObj));
            DrawGeoJsonRaw?.Invoke(JsonConvert.SerializeObject(geoJsonObj.FeatureCollection, Formatting.None), false);
            return true;
        }

        /// <summary>
        /// Writes the serialized collection back to the record cache when a record id was loaded,
        /// and to the view cache otherwise. It mirrors the branch LoadSync used for reading.
        /// </summary>
        private bool RebuildCache(IGeoJsonObjReadOnly geoJsonObj)
        {
            var serializedGeoJson = JsonConvert.SerializeObject(geoJsonObj.FeatureCollection, Formatting.None);

            if (_recordId > 0)
            {
                _mapViewCacheController.UpdateCacheByRecord(_viewId, _recordId, _embeddedCoId, serializedGeoJson);
            }
            else
            {
                _mapViewCacheController.UpdateCache(_viewId, serializedGeoJson);
            }

            return true;
        }

        private void OnFeatureHighlighted(string featureId, bool isHighlighted)
        {
            Logger.Trace($"Highlighting is not supported in optimized mode. FeatureId: {featureId}, IsHighlighted: {isHighlighted}");
        }

        /// <summary>
        /// Draw mode needs both the wrapper's draw flag and an embedded object id. Before the first
        /// load it is false.
        /// </summary>
        private bool IsMapDraw() => (_geoJson?.IsDrawEnabled ?? false) && _embeddedCoId > 0;

        /// <summary>
        /// The null checks let Load call this before any map exists. The view and toolbar are
        /// updated only in draw mode.
        /// </summary>
        private void DeselectCurrentFeature()
        {
            _geoJson?.DeselectFeature();
            _geoJson?.ClearTarget();
            if (IsMapDraw())
            {
                DeselectMapFeature?.Invoke();
                BuildDrawingTools();
            }
        }

        private void BuildGeoObjects(IGeoJsonObjReadOnly geoJsonObj)
        {
            // Only Point, LineString and Polygon geometries are wrapped. A constructor failure is
            // logged and skipped for that feature alone, so one bad feature does not stop the
            // rest.
            foreach (var feature in geoJsonObj.Features)
            {
                switch (feature.Geometry.Type)
                {
                    case GeoJSONObjectType.Point:
                        if (feature.Geometry is Point point)
                        {
                            try
                            {
                                _geoObjects.Add(new GeoPoint(feature, point));
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e.Message + " " + e.StackTrace, e);
                            }
                        }
                        break;
                    case GeoJSONObjectType.LineString:
                        if (feature.Geometry is LineString line)
                        {
                            try
                            {
                                _geoObjects.Add(new GeoPolyline(feature, line));
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e.Message + " " + e.StackTrace, e);
                            }
                        }
                        break;
                    case GeoJSONObjectType.Polygon:
                        if (feature.Geometry is Polygon polygon)
                        {
                            try
                            {
                                _geoObjects.Add(new GeoPolygon(feature, polygon));
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e.Message + " " + e.StackTrace, e);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sends up to three toolbar rows to the view: the drawing tools, a delete tool, and, while
        /// a feature is selected, a map-action entry. Each item captures the current flags for
        /// IsChecked, so every action rebuilds the whole set after it changes state.
        /// </summary>
        private void BuildDrawingTools()
        {
            var drawTools = new List<HoverToolsItem>
            {
                new()
                {
                    Type = HoverToolType.DrawPoint,
                    IsEnabled = true,
                    IsChecked = _drawPointTool,
                    Action = () =>
                    {
                        // Point toggle. If the line tool was active, the line is finalized by a
                        // task that is not awaited, so its ClearTarget may run after this method
                        // returns. Otherwise the selection and target are cleared at once.
                        _drawPointTool = !_drawPointTool;
                        if (_drawLineTool)
                        {
                            _drawLineTool = false;
                            HideLineDrawingCursor?.Invoke();
                            FinalizeLineDrawing();
                            _geoJson.DeselectFeature();
                            DeselectMapFeature?.Invoke();
                            BuildDrawingTools();
                        }
                        else
                        {
                            _geoJson.DeselectFeature();
                            _geoJson.ClearTarget();
                            DeselectMapFeature?.Invoke();
                            BuildDrawingTools();
                        }
                    }
                },
                new()
                {
                    Type = HoverToolType.DrawLine,
                    IsEnabled = true,
                    IsChecked = _drawLineTool,
                    Action = () =>
                    {
                        // Line toggle. It always turns the point tool off. Switching the line off
                        // finalizes the current line; switching it on starts with no selection or
                        // target.
                        _drawLineTool = !_drawLineTool;
                        _drawPointTool = false;
                        if (!_drawLineTool)
                        {
                            HideLineDrawingCursor?.Invoke();
                            FinalizeLineDrawing();
                            _geoJson.DeselectFeature();
                            DeselectMapFeature?.Invoke();
                            BuildDrawingTools();
                        }
                        else
                        {
                            _geoJson.DeselectFeature();
                            _geoJson.ClearTarget();
                            DeselectMapFeature?.Invoke();
                            BuildDrawingTools();
                        }
                    }
                }
            };

            if (SnappingConfigured)
            {
                drawTools.Add(new HoverToolsItem
                {
                    Type = HoverToolType.Snapping,
                    IsEnabled = true,
                    IsChecked = _snappingTool,
                    Action = () =>
                    {
                        _snappingTool = !_snappingTool;
                        PushSnappingState();
                        BuildDrawingTools();
                    }
                });
            }

            var actionTools = new List<HoverToolsItem>();
            // Delete tool. It is enabled only when a whole feature is selected (vertex index -1)
            // and that feature may be edited. Its action removes the feature, redraws the map and
            // starts the draw action without awaiting it.
            actionTools.Add(new HoverToolsItem
            {
                Type = HoverToolType.Action,
                IsEnabled = !string.IsNullOrEmpty(_geoJson?.SelectedFeatureId)
                    && _geoJson?.SelectedVertexIndex == -1
                    && CanExecuteMapDrawAction(_geoJson.SelectedFeatureId),
                IsChecked = false,
                Action = () =>
                {
                    var selectedFeatureId = _geoJson?.SelectedFeatureId;
                    if (string.IsNullOrEmpty(selectedFeatureId))
                    {
                        return;
                    }
                    _geoJson.DeleteFeature(selectedFeatureId);
                    _geoJson.DeselectFeature();
                    _geoJson.ClearTarget();
                    DeselectMapFeature?.Invoke();
                    EmitCurrentGeoJson();
                    ExecuteMapDrawAction();
                    BuildDrawingTools();
                }
            });

            var toolbarsData = new List<IList<HoverToolsItem>>
            {
                drawTools,
                actionTools
            };

            // Add custom 'map_action' items when a feature is selected
            if (!string.IsNullOrEmpty(_geoJson?.SelectedFeatureId)
                && _actions.Any(x => x.ActionType == CustomActionType.OnLongTapFeature))
            {
                toolbarsData.Add(new List<HoverToolsItem>
                {
                    new()
                    {
                        Type = HoverToolType.MapAction,
                        IsEnabled = true,
                        IsChecked = false,
                        Action = () =>
                        {
                            var context = _actions.Where(x => IsValid(x, CustomActionType.OnLongTapFeature))
                                .Select(x => new MapActionItemContext(x.Id, GetLocalizedActionName(x), id => ExecuteMapAction(id)))
                                .ToList();
                            if (context.Count > 0 && _geoJson.TouchCoordinates.HasValue)
                            {
                                ShowPopup?.Invoke(_geoJson.TouchCoordinates.Value, context);
                            }
                        }
                    }
                });
            }

            BuildHoverTools?.Invoke(toolbarsData);
        }

        private void PushSnappingState()
        {
            // The engine gets snapping only when both the appearance options and the user toggle
            // allow it.
            SetSnappingEnabled?.Invoke(SnappingConfigured && _snappingTool);
        }

        /// <summary>
        /// An unknown feature is never editable. In draw mode any existing feature is editable.
        /// Otherwise the feature's properties.editable value must be "free" or "associated"; any
        /// other value, or none, blocks the edit.
        /// </summary>
        private bool CanExecuteMapDrawAction(string featureId)
        {
            var feature = _geoJson.GetFeature(featureId);
            if (feature == null)
            {
                return false;
            }
            if (IsMapDraw())
            {
                return true;
            }
            var rawEditable = (feature.GetValueOrNull("properties") as IDictionary<string, object>)
                ?.GetValueOrNull("editable")?.ToString();
            return rawEditable == "free" || rawEditable == "associated";
        }

        private void AddNewDrawingPoint(Coordinates coords)
        {
            // Coordinates are rounded to 8 decimals, half away from zero, before they are stored.
            var lat = Math.Round(coords.Latitude, 8, MidpointRounding.AwayFromZero);
            var lon = Math.Round(coords.Longitude, 8, MidpointRounding.AwayFromZero);
            var point = new Point(new GeoJson.Net.Geometry.Position(lat, lon));
            var id = Guid.NewGuid().ToString();
            // Each new point gets a fresh GUID id and its own copy of the point defaults, so
            // editing one feature's properties does not change the shared defaults.
            var feature = new Feature(point, new Dictionary<string, object>(_geoJson.GeoJsonObj.PointDefaults), id);
            _geoJson.AddOrUpdateFeature(feature);
            EmitCurrentGeoJson();
            ExecuteMapDrawAction();
        }

        /// <summary>
        /// The cursor follows every tap. No feature exists until the appender reports a polyline.
        /// After that, each tap rebuilds the LineString in GeoJSON's longitude, latitude order
        /// under the same id and replaces the earlier version. The draw action waits for
        /// FinalizeLineDrawing.
        /// </summary>
        private void AddNewDrawingLinePoint(Coordinates coords)
        {
            _lineAppender.Append(coords);
            ShowLineDrawingCursor?.Invoke(coords.Longitude, coords.Latitude);

            if (!_lineAppender.HasPolyline())
            {
                return;
            }

            var line = new LineString(_lineAppender.Coordinates.Select(c => new List<double> { c.Longitude, c.Latitude }));
            var feature = new Feature(line, new Dictionary<string, object>(_geoJson.GeoJsonObj.LineDefaults), _lineAppender.Id);
            _geoJson.AddOrUpdateFeature(feature);
            EmitCurrentGeoJson();
        }

        private async Task FinalizeLineDrawing()
        {
            // The check must come before Reset, which discards the points. A line that never
            // reached a polyline is dropped without running the draw action.
            var hadPolyline = _lineAppender.HasPolyline();
            _lineAppender.Reset();
            if (hadPolyline)
            {
                await ExecuteMapDrawAction();
            }
            _geoJson.ClearTarget();
        }

        private void EmitCurrentGeoJson()
        {
            DrawGeoJsonRaw?.Invoke(JsonConvert.SerializeObject(_geoJson.GeoJsonObj.FeatureCollection, Formatting.None), false);
        }

        private async Task ExecuteMapDrawAction()
        {
            // Searches all model actions, not the tap lists, for the "map_draw_mc" alias with a
            // passing condition. After the action completes, the wrapper's pending draw action is
            // reset to None.
            var customAction = _modelActions.FirstOrDefault(x => x.Alias == "map_draw_mc" && CalculateScript(x.Condition));
            if (customAction is null)
            {
                Logger.Warn("ExecuteMapDrawAction: map_draw_mc action not found");
                return;
            }
            await ExecuteMapAction(customAction);
            _geoJson.SetAction(MapDrawAction.None);
        }

        private bool IsValid(CustomAction customAction, CustomActionType type)
        {
            return customAction.ActionType == type && CalculateScript(customAction.Condition);
        }

        /// <summary>
        /// An empty script, or "true" in any case, passes without the engine; "false" fails. Any
        /// other text is evaluated in _js, and an exception counts as false.
        /// </summary>
        private bool CalculateScript(string script)
        {
            if (string.IsNullOrEmpty(script) || script.ToLower().Equals("true"))
            {
                return true;
            }
            if (script.ToLower().Equals("false"))
            {
                return false;
            }
            try
            {
                var result = _js.CalculateFunction(script, false, false);
                return result;
            }
            catch (Exception e)
            {
                Logger.Error($"Script = {script} throws {e.Message} {e.StackTrace}", e);
            }
            return false;
        }

        private string GetLocalizedActionName(CustomAction action)
        {
            // Looks up a per-action localized key and falls back to the action's own name.
            return _l10NProvider.GetStringFor(_coId, $"actions.{action.Id}.name", action.Name);
        }

        /// <summary>
        /// Cancels any running UI action and shows progress. The work then runs on the thread pool,
        /// and ExecuteMapActionSync stops the progress indicator itself.
        /// </summary>
        private async Task ExecuteMapAction(CustomAction action)
        {
            CancelCurrentAction?.Invoke();
            StartLoading?.Invoke(_l10NProvider.GetStringFor("executing_of_action", "Executing of action..."));
            await Task.Run(() => ExecuteMapActionSync(action));
        }

        /// <summary>
        /// Looks only in the tap and long-tap list, so an id outside it is ignored silently.
        /// </summary>
        private async Task ExecuteMapAction(int actionId)
        {
            var action = _actions.FirstOrDefault(x => x.Id == actionId);
            if (action is not null)
            {
                await ExecuteMapAction(action);
            }
        }

        /// <summary>
        /// Runs the client script first. A false result skips the server call entirely. The request
        /// uses CiId -1 plus the loaded object and view ids, and its ui_params come from the
        /// script's completion value. Any exception is shown and logged, and loading always stops.
        /// </summary>
        private void ExecuteMapActionSync(CustomAction action)
        {
            try
            {
                Logger.Debug($"Perform execution of '{action.Name}' action with id '{action.Id}' and alias {action.Alias}");

                if (!ExecuteClientPartForCustomAction(action))
                {
                    Logger.Debug("ExecuteClientPartForCustomAction return false");
                    return;
                }

                var uiParams = ExtractUiParamsJson();
                var actionId = action.Id;
                var parameters = new InstanceActionExecution
                {
                    CiId = -1,
                    CoId = _coId,
                    ActionId = actionId,
                    ViewId = _viewId,
                    UiParams = uiParams
                };

                CustomActionResult actionResult = _actionExecutionLogicFactory.Create().Execute(_js, action, parameters);

                ShowMessageFrom(actionResult);
                RedirectBy(actionResult);
            }
            catch (Exception ex)
            {
                ShowError?.Invoke(ex.Message);
                Logger.Error(ex.Message + " " + ex.StackTrace, ex);
            }
            finally
            {
                StopLoading?.Invoke();
            }
        }

        private bool ExecuteClientPartForCustomAction(CustomAction customAction)
        {
            if (customAction is null || string.IsNullOrEmpty(customAction.Script) || customAction.Script.ToLower().Equals("true"))
            {
                return true;
            }
            // The script is wrapped so that reaching its end returns true; a script that returns
            // false stops the action. A ClientOnly action still runs its script, but the method
            // then returns false so the server part is skipped.
            string functionToExec = $"customAction = function() {{\n{customAction.Script}; \nreturn true;}}; customAction();";
            return _js.CalculateFunction(functionToExec, false, true) && !customAction.ClientOnly;
        }

        private string ExtractUiParamsJson()
        {
            try
            {
                // The completion value is round-tripped through JSON, and only an object result is
                // inspected. For example, a completion of {"ui_params":{"a":1}} yields the string
                // {"a":1}. Anything else, or any failure, gives null.
                var completionValue = _js.GetCompletionValue();
                if (completionValue == null)
                {
                    return null;
                }
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(completionValue);
                if (!json.TrimStart().StartsWith("{"))
                {
                    return null;
                }
                var dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                if (dict != null && dict.TryGetValue("ui_params", out var uiParams) && uiParams != null)
                {
                    return Newtonsoft.Json.JsonConvert.SerializeObject(uiParams);
                }
            }
            catch (Exception e)
            {
                Logger.Error("ExtractUiParamsJson failed: " + e.Message, e);
            }
            return null;
        }

        private void ShowMessageFrom(CustomActionResult actionResult)
        {
            // Nothing is shown when the message text is null. A missing type counts as "info".
            // Info and warning go to ShowInfo, and every other type goes to ShowError, each with a
            // localized fallback for empty text.
            if (actionResult.Message?.Value is null)
            {
                return;
            }

            var type = actionResult.Message.Type ?? "info";

            if (Equals(type, "info") || Equals(type, "warning"))
            {
                ShowInfo?.Invoke(string.IsNullOrEmpty(actionResult.Message.Value)
                    ? _l10NProvider.GetStringFor("empty_msg", "Empty message")
                    : actionResult.Message.Value);
            }
            else
            {
                ShowError?.Invoke(string.IsNullOrEmpty(actionResult.Message.Value)
                    ? _l10NProvider.GetStringFor("cant_execute_action", "Can't Execute Action")
                    : actionResult.Message.Value);
            }
        }

        private void RedirectBy(CustomActionResult actionResult)
        {
            // "form" opens a popup when the options set popup to "preview" or "full", and the full
            // form otherwise. "view" is routed by view type, "back" navigates back, and "none"
            // does nothing. Any other target, including null, is reported by name.
            switch (actionResult.Target)
            {
                case "form":
                    if (!string.IsNullOrEmpty(actionResult.Options))
                    {
                        var args = JsonConvert.DeserializeObject<Dictionary<string, string>>(actionResult.Options);
                        if (args.ContainsKey("popup") && args.TryGetValue("popup", out var popup))
                        {
                            if (popup.Equals("preview") || popup.Equals("full"))
                            {
                                OpenFormPopup?.Invoke(actionResult.CoId, actionResult.Instance.CiId, actionResult.ViewId, actionResult.Instance, false);
                                break;
                            }
                        }
                    }
                    OpenForm?.Invoke(actionResult.CoId, actionResult.Instance.CiId, actionResult.ViewId, actionResult.Instance);
                    break;
                case "view":
                    OnActionResultViewReceived(actionResult.CoId, actionResult.ViewId, actionResult.Conditions, actionResult.MapLayers, actionResult.MapMode, actionResult.MapRecord, actionResult.FormMode);
                    break;
                case "back":
                    GoBack?.Invoke();
                    break;
                default:
                    ShowError?.Invoke(string.Format(_l10NProvider.GetStringFor("unknown_target", "Unknown target '{0}'"), actionResult.Target ?? "null"));
                    break;
                case "none":
                    break;
            }
        }

        private void OnActionResultViewReceived(int coId, int viewId, string? conditions, string? mapLayers, string? mapMode, int mapRecord, FormModes formMode)
        {
            // Uses only the local view store; unlike GetView, it does not sync when the view is
            // missing. Map views receive layers, mode, record and form mode, while other views
            // receive only the conditions.
            var specificView = _viewController.GetEntryBy(coId, viewId);

            if (specificView is null)
            {
                Logger.Debug($"Action result view not found, id: {viewId}");
                ShowError?.Invoke(_l10NProvider.GetStringFor("view_not_found", "View not found"));
            }
            else if (specificView.ViewType == CustomViewType.Map)
            {
                OpenMapView?.Invoke(coId, viewId, conditions, mapLayers, mapMode, mapRecord, formMode);
            }
            else
            {
                OpenView?.Invoke(coId, viewId, conditions);
            }
        }
    }
}
