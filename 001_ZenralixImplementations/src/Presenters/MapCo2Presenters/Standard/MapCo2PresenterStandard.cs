/*
 * Presenter behind a map screen: it loads a cached GeoJSON document for a view or a single record,
 * turns its features into point, line and polygon objects plus a legend, and pushes them to the
 * view through callbacks that the view assigns. Load must finish first, because it creates the
 * GeoJSON wrapper, the JavaScript environment and the action lists that the tap, long-press, move
 * and delete handlers read. Actions are gated by script conditions run in that environment. A
 * chosen action runs its client script, then a server-side execution logic whose result can show a
 * message or navigate. The GeoJSON wrapper calls back into UpdateCache, RebuildCache and
 * OnFeatureHighlighted to keep the drawn objects, the legend and the stored cache in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeoJson.Net;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.Custom.Actions.Controllers;
using Zenralix.Interfaces.Components.Custom.Actions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.MapViewCaches;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.JsEnvironments.Beans;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.BusinessLogics.ActionExecutionLogics;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Presenters.JsBgActions;
using Zenralix.Interfaces.Presenters.JsUiActions;
using Zenralix.Interfaces.Presenters.MapCo2Presenters;
using Zenralix.Interfaces.Presenters.MapCo2Presenters.Beans;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Presenters.MapCo2Presenters.Standard
{
    public class MapCo2PresenterStandard : IMapCo2Presenter
    {
        /// <summary>
        /// Property keys read from each feature when linking features to legend sections and
        /// groups. A feature whose group is "default" gets a legend entry of its own.
        /// </summary>
        private const string SectionKey = "section";
        private const string GroupKey = "group";
        private const string DefaultKey = "default";

        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<MapCo2PresenterStandard>();
        /// <summary>
        /// Ordering used only by InsertSorted. FilterAndSort orders groups with the default string
        /// comparer instead.
        /// </summary>
        private static readonly IComparer<string> StringOrderComparer = new StringComparator();

        private readonly IMapViewCacheController _mapViewCacheController;
        private readonly ICustomViewController _viewController;
        private readonly ICustomActionController _actionController;
        private readonly IGeoJsonCreator _geoJsonCreator;
        private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
        /// <summary>
        /// Rebuilt on every load. It is not readonly because BuildJsEnvironment replaces it, and
        /// every condition script and client action script runs in it.
        /// </summary>
        private IJsEnvironment _js;
        private readonly IJsUiActionsPresenter _jsUiActionsPresenter;
        private readonly IJsBgActionsPresenter _jsBgActionsPresenter;
        private readonly IL10NProvider _l10NProvider;
        private readonly IServerTimeProviderReadOnly _serverTimeProvider;
        private readonly IActionExecutionLogicFactory _actionExecutionLogicFactory;

        private int _coId;
        private int _viewId;
        private int _embeddedCoId;
        private int _recordId;
        /// <summary>
        /// One list shared by the load, tap, move, draw and delete paths. UpdateCache clears and
        /// refills it whenever the GeoJSON wrapper reports a change.
        /// </summary>
        private readonly List<GeoObject> _geoObjects = new List<GeoObject>();
        private IGeoJson _geoJson;
        /// <summary>
        /// _modelActions holds every action of the object, and the map_draw_mc lookup uses it.
        /// _actions holds only the click and long-press actions with a condition, highest Order
        /// first.
        /// </summary>
        private IList<CustomAction> _modelActions;
        private IList<CustomAction> _actions;
        private AppearanceOptions _appearanceOptions;

        private bool _drawLineTool;
        private bool _drawPointTool;
        private bool _snappingTool = true;
        /// <summary>
        /// True when neither the point tool nor the line tool is switched on.
        /// </summary>
        public bool InDrawingMode => !_drawPointTool && !_drawLineTool;
        /// <summary>
        /// Outside draw mode this is true. In draw mode it is true only while no feature is
        /// targeted. It reads _geoJson, so it assumes a load has created it.
        /// </summary>
        public bool CanShowContextMenu => !IsMapDraw() || _geoJson.TargetFeatureId == null;

        /// <summary>
        /// Collects the taps made while the line tool is on. FinishLineDrawing turns them into a
        /// real polyline and then resets it.
        /// </summary>
        private readonly ILineAppender _lineAppender = new LineAppender();
        /// <summary>
        /// The view sets these callbacks. Every call site uses ?.Invoke, so an unset callback is
        /// skipped silently.
        /// </summary>
        public Action<IList<GeoObject>> DrawGeoJsonObjects { get; set; }
        public Action<GeoObject> AddGeoJsonObject { get; set; }
        public Action<GeoObject> RemoveGeoJsonObject { get; set; }
        public Action<GeoObject> UpdateHighlightedObject { get; set; }
        public Action<IList<GeoLegendSection>> DrawLegend { get; set; }
        public Action<IList<HoverToolsItem>> BuildHoverTools { get; set; }
        public Action<BoundingBox> ShowInitialPosition { get; set; }

        public Action<string, string, bool> UpdateTitle { get; set; }

        public Action StartLoading { get; set; }
        public Action StopLoading { get; set; }
        public Action<string> ShowError { get; set; }
        public Action<string> ShowInfo { get; set; }

        public Action<Coordinates, IList<MapActionItemContext>> ShowPopup { get; set; }
        /// <summary>
        /// Geometry helpers from the view. When they are unset, GetSelectedGeoObject falls back to
        /// values that match any point, match polylines only on an infinite diameter, and never
        /// match a polygon.
        /// </summary>
        public Func<Coordinates, double> TouchDiameterInMetersFrom { get; set; }
        public Func<IList<Coordinates>, Coordinates, Tuple<double, Coordinates>> DistanceToPoint { get; set; }
        public Func<IList<Coordinates>, Coordinates, bool> IsPointInsidePolygon { get; set; }

        public Action<int, int, int, CustomInstance> OpenForm { get; set; }
        public Action<int, int, int, CustomInstance, bool> OpenFormPopup { get; set; }
        public Action<int, int, string> OpenView { get; set; }
        public Action<int, int, string, string, string, int, FormModes> OpenMapView { get; set; }

        public Action<AppearanceOptions> ApplyAppearanceOptions { get; set; }

        public Action GoBack { get; set; }
        public Action CancelCurrentAction { get; set; }

        public MapCo2PresenterStandard(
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
            // The constructor only stores its dependencies. No data is touched until Load is
            // called.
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

        public void Load(int coId, int viewId, int embeddedCoId, int recordId, int parentFormId)
        {
            // Starts the load on a background task and returns at once. LoadSync catches and
            // reports every exception, so nothing escapes the task.
            Task.Factory.StartNew(() => LoadSync(coId, viewId, embeddedCoId, recordId, parentFormId));
        }

        /// <summary>
        /// Each tuple is an id and a flag. When the flag is true the id is matched against the
        /// object's Group; when it is false it is matched against the object's own Id. For example,
        /// ("roads", true) and ("p7", false) would update every object in group "roads" plus object
        /// "p7".
        /// </summary>
        public void SetSelected(IList<Tuple<string, bool>> geoObjectIds, bool isSelected)
        {
            foreach (var geoObject in _geoObjects.Where(x => geoObjectIds
                         .Where(groupItem => groupItem.Item2)
                         .Select(gi => gi.Item1)
                         .Contains(x.Group) || geoObjectIds
                         .Where(simpleItem => !simpleItem.Item2)
                         .Select(si => si.Item1)
                         .Contains(x.Id)))
            {
                // GetSelectedGeoObject only hit-tests objects whose IsEnabled is true, so this
                // hides or restores them for tap selection.
                geoObject.IsEnabled = isSelected;
            }
        }

        public void SetSelectedGeoObjectVertex(string featureId, int vertexIndex, Coordinates vertexCoordinates)
        {
            // The vertex is selected on the GeoJSON wrapper first, so that the rebuilt tools see
            // the new SelectedVertexIndex. Any index other than -1 disables the Remove tool.
            _geoJson.SelectFeatureVertex(vertexIndex, vertexCoordinates);
            BuildDrawingTools();
        }

        public async Task<GeoObject> MoveGeoObject(string id, params IList<Coordinates> points)
        {
            StartLoading?.Invoke();
            // The wrapper and the in-memory object are updated on a worker thread. The draw action
            // then runs only for a feature whose "editable" property is "free" or "associated".
            var updatedGeoObject = await Task.Run(() => MoveGeoObjectSync(id, points));
            if (CanExecuteMapDrawAction(id))
            {
                await ExecuteMapDrawAction();
            }

            StopLoading?.Invoke();
            return updatedGeoObject;
        }

        public void HandleTap(Coordinates coordinates)
        {
            // An active drawing tool takes every tap, so no hit test or action runs while the
            // point or line tool is on.
            if (_drawPointTool)
            {
                Logger.Debug("Add new drawing point");
                AddNewDrawingPoint(coordinates);
                return;
            }

            if (_drawLineTool)
            {
                Logger.Debug("Add new drawing line point");
                AddNewDrawingLinePoint(coordinates);
                return;
            }

            var selectedObjectResult = GetSelectedGeoObject(coordinates);

            // The hit test returns a snapped position: the point's own coordinates, the nearest
            // spot on a polyline, or the raw tap. That position is kept as the touch location for
            // popups.
            _geoJson.TouchCoordinates = selectedObjectResult?.Item2;

            // GetSelectedGeoObject never returns null, so the ?. is only defensive. A miss returns
            // a null object and clears both the selection and the target.
            if (selectedObjectResult?.Item1 == null)
            {
                _geoJson.DeselectFeature();
                _geoJson.ClearTarget();
                return;
            }

            _geoJson.SetTargetFeature(selectedObjectResult.Item1.Id);
            // Resets any pending draw action, so the next action starts from none.
            _geoJson.SetAction(MapDrawAction.None);
            if (IsMapDraw())
            {
                _geoJson.SelectFeature(selectedObjectResult.Item1.Id);
            }

            // _actions is ordered by Order descending, so this picks the highest-ordered click
            // action whose condition passes. Only when no such action exists does a tap open a
            // form popup.
            var action = _actions.FirstOrDefault(x => IsValid(x, CustomActionType.MapClickResolved));
            if (action != null)
            {
                ExecuteMapAction(action);
                return;
            }

            TryOpenFormPopup(selectedObjectResult.Item1);
        }

        /// <summary>
        /// This overload handles a tap that the view has already matched to a feature id. No hit
        /// test runs here, and neither IsEnabled nor the drawing tools are checked.
        /// </summary>
        public void HandleTap(string id, Coordinates coordinates)
        {
            // Tapping the feature that is already selected toggles it off instead of running
            // actions.
            if (id == _geoJson.SelectedFeatureId)
            {
                _geoJson.DeselectFeature();
                _geoJson.ClearTarget();
                return;
            }

            _geoJson.TouchCoordinates = coordinates;
            _geoJson.SelectFeature(id);
            var action = _actions.FirstOrDefault(x => IsValid(x, CustomActionType.MapClickResolved));
            if (action != null)
            {
                ExecuteMapAction(action);
                return;
            }

            TryOpenFormPopup(id);
        }

        private void TryOpenFormPopup(string id)
        {
            var geoObject = _geoObjects.FirstOrDefault(x => x.Id == id);
            TryOpenFormPopup(geoObject);
        }

        private void TryOpenFormPopup(GeoObject geoObject)
        {
            if (geoObject == null || !CanOpenForm(geoObject))
            {
                return;
            }

            // The lifted comparison is false when Ref is null, so the object's own ModelId and
            // RecordId are used. For example, a Ref of {CoId 0, CiId 0} also falls back to ModelId
            // and RecordId.
            var coId = geoObject.Ref?.CoId > 0 ? geoObject.Ref?.CoId : geoObject.ModelId;
            var ciId = geoObject.Ref?.CiId > 0 ? geoObject.Ref?.CiId : geoObject.RecordId;
            if (coId.HasValue && ciId.HasValue)
            {
                // The current view id is passed only when the form belongs to the same object as
                // this map. Otherwise -1 is passed.
                OpenFormPopup?.Invoke(coId.Value, ciId.Value, coId == _coId ? _viewId : -1, null, false);
            }
        }

        private bool CanOpenForm(GeoObject geoObject)
        {
            // The appearance "click" map is keyed by "point", "line" or "polygon". Other geometry
            // types never open a form.
            var geoObjectType =
                geoObject is GeoPoint ? "point" :
                geoObject is GeoPolyline ? "line" :
                geoObject is GeoPolygon ? "polygon" : null;
            object clickType = null;
            if (geoObjectType != null && _appearanceOptions?.Click?.TryGetValue(geoObjectType, out clickType) == true)
            {
                if (clickType == null)
                {
                    return false;
                }
                // A form opens only when the configured value equals the string "form". A missing
                // key, a null value or any other value gives false.
                return clickType.Equals("form");
            }

            return false;
        }

        public void HandleLongPress(Coordinates coordinates)
        {
            var selectedObjectResult = GetSelectedGeoObject(coordinates);
            _geoJson.TouchCoordinates = selectedObjectResult?.Item2;

            if (selectedObjectResult?.Item1 == null)
            {
                return;
            }

            _geoJson.SetTargetFeature(selectedObjectResult.Item1.Id);

            // Builds one popup entry for each long-press action whose condition passes now. Each
            // entry runs its action later by id, looked up again in _actions.
            var items = _actions
                .Where(x => IsValid(x, CustomActionType.MapLongPressed))
                .Select(x => new MapActionItemContext(x.Id, GetLocalizedActionName(x), i => { ExecuteMapAction(i); }))
                .ToList();

            if (items.Count > 0)
            {
                ShowPopup?.Invoke(coordinates, items);
            }
        }

        public void HandleLongPress(string id, Coordinates coordinates)
        {
            // Unlike the coordinate overload, this one does not clear the target or the selection
            // when nothing is found. It targets the given id directly.
            _geoJson.TouchCoordinates = coordinates;
            _geoJson.SetTargetFeature(id);

            var items = _actions
                .Where(x => IsValid(x, CustomActionType.MapLongPressed))
                .Select(x => new MapActionItemContext(x.Id, GetLocalizedActionName(x), i => { ExecuteMapAction(i); }))
                .ToList();

            if (items.Count > 0)
            {
                ShowPopup?.Invoke(coordinates, items);
            }
        }

        private void LoadSync(int coId, int viewId, int embeddedCoId, int recordId, int parentFormId)
        {
            try
            {
                LoadSyncUnsafe(coId, viewId, embeddedCoId, recordId, parentFormId);
            }
            catch (Exception e)
            {
                Logger.Error("Error loading map: " + e.Message + " " + e.StackTrace, e);
                ShowError?.Invoke(e.Message);
            }
            finally
            {
                // StopLoading runs on success, on failure and after an early return in
                // LoadSyncUnsafe, so a loading indicator started elsewhere is always closed.
                StopLoading?.Invoke();
            }
        }

        private void LoadSyncUnsafe(int coId, int viewId, int embeddedCoId, int recordId, int parentFormId)
        {
            _coId = coId;
            _viewId = viewId;
            _embeddedCoId = embeddedCoId;
            _recordId = recordId;

            // Clearing here matters because BuildGeoObjects only appends. Without it, a reload
            // would duplicate every object.
            _geoObjects.Clear();
            // We need to reset tools on each page load
            _drawPointTool = false;
            _drawLineTool = false;
            _snappingTool = true;
            // A positive recordId loads the cache scoped to that record and embedded object.
            // Otherwise the whole view's cache is used.
            var cacheResult = recordId > 0
                ? _mapViewCacheController.GetCacheByRecord(coId, viewId, recordId, embeddedCoId)
                : _mapViewCacheController.GetCache(coId, viewId);
            var view = GetView(coId, viewId);
            // The title is built before the status check, so it still appears when the cache load
            // fails and an error is shown.
            BuildAndUpdateTitle(view);
            if (cacheResult.Status != Statuses.ResourceAccess.OK &&
                cacheResult.Status != Statuses.ResourceAccess.NotChanged)
            {
                ShowError?.Invoke(cacheResult.ErrorMessage);
                return;
            }

            // The three callbacks passed here are how the wrapper later reports edits: refresh the
            // drawn objects, persist the feature collection, and change the highlight.
            _geoJson = _geoJsonCreator.Create(
                cacheResult.Result,
                coId,
                view,
                embeddedCoId,
                recordId,
                parentFormId,
                UpdateCache,
                RebuildCache,
                OnFeatureHighlighted);

            // The order matters. The JS environment needs _geoJson for FillContext, and
            // SetupActions must come first because BuildDrawingTools below filters _actions.
            BuildJsEnvironment();
            SetupActions();

            _appearanceOptions = _geoJson.AppearanceOptions;
            ApplyAppearanceOptions?.Invoke(_appearanceOptions);

            var legend = BuildLegendSections(_geoJson.GeoJsonObj);
            DrawLegend?.Invoke(legend);

            var boundingBox = BuildGeoObjects(_geoJson.GeoJsonObj);
            // The view is fitted to the bounding box of all features only when the appearance
            // options give no initial point.
            if (_appearanceOptions == null || !_appearanceOptions.InitialPoint.HasValue)
            {
                ShowInitialPosition?.Invoke(boundingBox);
            }

            DrawGeoJsonObjects?.Invoke(_geoObjects);
            if (IsMapDraw())
            {
                BuildDrawingTools();
            }
        }

        private void BuildAndUpdateTitle(CustomView currentView)
        {
            Logger.Trace("BuildAndUpdateTitle called");
            // If no view was found even after a sync, a localized "Map" title is used.
            var pageTitle = currentView?.Name ?? _l10NProvider.GetStringFor("map", "Map");
            var lastUpdateTimeMs = _mapViewCacheController.GetCacheSyncTime(_viewId);
            // A negative sync time is clamped to 0 before formatting against the current server
            // time.
            if (lastUpdateTimeMs < 0)
            {
                lastUpdateTimeMs = 0;
            }

            var lastUpdateTime = lastUpdateTimeMs.ToLastSyncDateFormat(_serverTimeProvider.CurrentTime);
            UpdateTitle?.Invoke(pageTitle, lastUpdateTime, true);
        }

        private BoundingBox BuildGeoObjects(IGeoJsonObjReadOnly geoJsonObj)
        {
            var boundingBox = new BoundingBox();
            // Appends to _geoObjects and grows one bounding box over every feature that converts
            // successfully. Callers must clear the list first.
            foreach (var feature in geoJsonObj.Features)
            {
                var geometry = feature.Geometry.Type;
                switch (geometry)
                {
                    case GeoJSONObjectType.Point:
                        if (feature.Geometry is Point point)
                        {
                            // Each conversion is guarded on its own, so one malformed feature is
                            // logged and skipped while the rest still load.
                            try
                            {
                                var geoPoint = new GeoPoint(feature, point);
                                _geoObjects.Add(geoPoint);
                                boundingBox.Add(new List<Coordinates> { geoPoint.Coordinates });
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
                                var geoLine = new GeoPolyline(feature, line);
                                _geoObjects.Add(geoLine);
                                boundingBox.Add(geoLine.Coordinates);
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
                                var geoPolygon = new GeoPolygon(feature, polygon);
                                _geoObjects.Add(geoPolygon);
                                boundingBox.Add(geoPolygon.Coordinates);
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e.Message + " " + e.StackTrace, e);
                            }
                        }

                        break;
                    // Multi-geometries, collections and nested features are skipped without an
                    // object or a bounding box entry.
                    case GeoJSONObjectType.MultiPoint:
                    case GeoJSONObjectType.MultiLineString:
                    case GeoJSONObjectType.MultiPolygon:
                    case GeoJSONObjectType.GeometryCollection:
                    case GeoJSONObjectType.Feature:
                    case GeoJSONObjectType.FeatureCollection:
                        break;
                    default:
                        // Any other enum value throws. The exception escapes to the caller, which
                        // for a load is the catch in LoadSync.
                        throw new ArgumentOutOfRangeException();
                }
            }

            return boundingBox;
        }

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
            // Hands the new environment to the GeoJSON wrapper so that scripts can reach the map's
            // feature data.
            _geoJson.FillContext(_js);
        }

        private void SetupActions()
        {
            _modelActions = _actionController.GetEntriesBy(_coId);
            // When no actions are stored for this object, one synchronous sync is attempted and
            // the lookup runs again. The list can still be empty afterwards.
            if (_modelActions.Count == 0)
            {
                _actionController.SyncForCoBySync(_coId);
                _modelActions = _actionController.GetEntriesBy(_coId);
            }

            // Only click and long-press actions with a non-empty condition are kept. The
            // descending Order sort makes FirstOrDefault in the tap handlers pick the
            // highest-ordered match.
            _actions = _modelActions
                .Where(x => (x.ActionType == CustomActionType.MapClickResolved || x.ActionType == CustomActionType.MapLongPressed)
                            && !string.IsNullOrEmpty(x.Condition))
                .OrderByDescending(x => x.Order)
                .ToList();
        }

        private static List<GeoLegendSection> BuildLegendSections(IGeoJsonObjReadOnly geoJsonObj)
        {
            var sections = FilterAndSort(
                    geoJsonObj.Sections?.Select(s => new GeoLegendSection(s)),
                    s => !s.Hidden
            );

            // When no visible sections exist, a section is built from an empty dictionary, so that
            // groups and default items still have somewhere to go.
            if (!sections.Any())
            {
                sections.Add(new GeoLegendSection(new Dictionary<string, object>()));
            }

            // Put all groups into sections
            var groups = FilterAndSort(
                geoJsonObj.Groups?.Select(g => new GeoLegendGroup(g)),
                g => !g.Hidden,
                g => g.Name
            );
            // A group is attached to the first section whose Id equals its Section value. A group
            // without a matching section is dropped.
            foreach (var group in groups)
            {
                sections.FirstOrDefault(s => Equals(s.Id, group.Section))?.Groups.Add(group);
            }

            // Link legend elements to map objects
            var features = geoJsonObj.Features ?? Enumerable.Empty<Feature>();
            foreach (var feature in features)
            {
                // GetPropertyValue returns an empty string for a missing key, so a feature without
                // a section property only matches a section whose Id equals "".
                var sectionId = GetPropertyValue(feature.Properties, SectionKey);
                var section = sections.FirstOrDefault(s => Equals(s.Id, sectionId));
                if (section == null)
                {
                    continue;
                }

                var groupId = GetPropertyValue(feature.Properties, GroupKey);
                // A feature is added as its own legend entry only when its group is "default" and
                // the section has no group with that id. It is inserted in place by name with
                // StringOrderComparer.
                if (!section.Groups.Any(g => Equals(g.Id, groupId)) && Equals(groupId, DefaultKey))
                {
                    var defaultGroup = new GeoLegendItem(feature);
                    if (!defaultGroup.Hidden)
                    {
                        InsertSorted(section.Groups, defaultGroup, x => x.Name);
                    }
                }
            }

            // Cleanup, remove empty sections/groups
            var legend = sections
                .Where(s => !s.Hidden && s.Groups.Any(g => !g.Hidden))
                .ToList();

            return legend;
        }

        private static List<T> FilterAndSort<T>(IEnumerable<T> items, Func<T, bool> filter,
            Func<T, string> nameSelector = null) where T : class
        {
            // A null source yields an empty list rather than a null list. Sorting is applied only
            // when a name selector is given.
            var query = (items?.Where(filter) ?? new List<T>());
            if (nameSelector != null)
            {
                query = query.OrderBy(nameSelector);
            }

            return query.ToList();
        }

        private static string GetPropertyValue(IDictionary<string, object> properties, string key)
        {
            // A missing key and a null value both give an empty string. Any other value is
            // converted with ToString.
            return properties.TryGetValue(key, out var value) ? value?.ToString() ?? string.Empty : string.Empty;
        }

        private static void InsertSorted<T>(IList<T> list, T item, Func<T, string> nameSelector)
        {
            int i = 0;
            // A linear scan that stops at the first element not ordered before the item. An item
            // therefore goes before any existing element with an equal name. For example,
            // inserting "c" into ["b","d"] passes "b" and stops at "d", so it lands at index 1.
            while (i < list.Count && StringOrderComparer.Compare(nameSelector(item), nameSelector(list[i])) > 0)
            {
                i++;
            }
            list.Insert(i, item);
        }

        private CustomView GetView(int coId, int viewId)
        {
            var view = _viewController.GetEntryBy(coId, viewId);
            if (view != null)
            {
                return view;
            }

            // The view is fetched locally first. On a miss the object's views are synced once and
            // the lookup is retried, so the result can still be null.
            _viewController.SyncForCoBySync(coId);
            return _viewController.GetEntryBy(coId, viewId);
        }

        private Tuple<GeoObject, Coordinates> GetSelectedGeoObject(Coordinates coords)
        {
            // Without a diameter callback every distance check passes. This means that the first
            // enabled point in list order wins.
            var touchDiameter = TouchDiameterInMetersFrom?.Invoke(coords) ?? double.MaxValue;
            // Priority is fixed: points first, then polylines, then polygons. A point within reach
            // wins even if it lies inside a polygon.
            foreach (var point in _geoObjects.Where(x=>x.IsEnabled).OfType<GeoPoint>())
            {
                if (touchDiameter >= PositioningExtension.DeterminingDistances(point.Coordinates, coords))
                {
                    return Tuple.Create<GeoObject, Coordinates>(point, point.Coordinates);
                }
            }

            foreach (var polyline in _geoObjects.Where(x=>x.IsEnabled).OfType<GeoPolyline>())
            {
                // The callback returns the distance and the nearest coordinate on the line, and
                // that coordinate becomes the touch position. When the callback is unset, the
                // distance is MaxValue, which only passes when the diameter is also MaxValue.
                var distanceToPoint = DistanceToPoint?.Invoke(polyline.Coordinates, coords) ??
                                      Tuple.Create(double.MaxValue, coords);
                if (distanceToPoint.Item1 <= touchDiameter)
                {
                    return Tuple.Create<GeoObject, Coordinates>(polyline, distanceToPoint.Item2);
                }
            }

            // Polygons are tested from the end of the list backwards, so when polygons overlap the
            // one added last is chosen.
            foreach (var polygon in _geoObjects.Where(x=>x.IsEnabled).OfType<GeoPolygon>().Reverse())
            {
                if (IsPointInsidePolygon?.Invoke(polygon.Coordinates, coords) ?? false)
                {
                    return Tuple.Create<GeoObject, Coordinates>(polygon, coords);
                }
            }

            return Tuple.Create<GeoObject, Coordinates>(null, coords);
        }

        private void AddNewDrawingPoint(Coordinates coords)
        {
            var point = AddGeoPoint(coords);
            _geoObjects.Add(point);
            AddGeoJsonObject?.Invoke(point);
            // Every new point triggers the map_draw_mc action.
            ExecuteMapDrawAction();
        }

        private GeoPoint AddGeoPoint(Coordinates coordinates)
        {
            // Coordinates are rounded to 8 decimal places, away from zero. For example, a latitude
            // of 12.345678905 becomes 12.34567891.
            var geoPoint = new Point(
                new Position(
                    Math.Round(coordinates.Latitude, 8,
                        MidpointRounding.AwayFromZero),
                    Math.Round(coordinates.Longitude, 8,
                        MidpointRounding.AwayFromZero)));
            var id = Guid.NewGuid().ToString();
            // Each new point gets a fresh GUID id and its own copy of the point default
            // properties, so later edits to one feature's properties do not touch the defaults.
            var feature = new Feature(geoPoint, new Dictionary<string, object>(_geoJson.GeoJsonObj.PointDefaults), id);
            _geoJson.AddOrUpdateFeature(feature);
            return new GeoPoint(feature, geoPoint);
        }

        private void AddNewDrawingLinePoint(Coordinates coords)
        {
            _lineAppender.Append(coords);
            // Only a preview is drawn here. The line is not added to _geoObjects or to the GeoJSON
            // until FinishLineDrawing.
            var polylineMockup = _lineAppender.Build();
            AddGeoJsonObject?.Invoke(polylineMockup);
        }

        private bool UpdateCache(IGeoJsonObjReadOnly geoJsonObj)
        {
            var legend = BuildLegendSections(geoJsonObj);
            DrawLegend?.Invoke(legend);

            // The wrapper calls this when its data changes. The legend is redrawn and every map
            // object is rebuilt from scratch, and the method always returns true.
            _geoObjects.Clear();
            BuildGeoObjects(geoJsonObj);
            DrawGeoJsonObjects?.Invoke(_geoObjects);
            return true;
        }

        private bool RebuildCache(IGeoJsonObjReadOnly geoJsonObj)
        {
            if (_recordId > 0)
            {
                // Persists the whole feature collection as compact JSON, keyed by record when this
                // map was opened for a record and by view otherwise.
                _mapViewCacheController.UpdateCacheByRecord(_viewId, _recordId, _embeddedCoId,
                    JsonConvert.SerializeObject(geoJsonObj.FeatureCollection, Formatting.None));
            }
            else
            {
                _mapViewCacheController.UpdateCache(_viewId,
                    JsonConvert.SerializeObject(geoJsonObj.FeatureCollection, Formatting.None));
            }

            return true;
        }

        private void OnFeatureHighlighted(string featureId, bool isHighlighted)
        {
            // Highlight changes are ignored outside draw mode.
            if (!IsMapDraw())
            {
                return;
            }

            if (isHighlighted)
            {
                // The tools are rebuilt only when the id matches a known object. An unknown id
                // leaves the current highlight as it is.
                if (HighlightObject(featureId))
                {
                    BuildDrawingTools();
                }

                return;
            }

            // Removing the highlight clears it in the view and rebuilds the tools so that their
            // enabled states follow.
            UpdateHighlightedObject?.Invoke(null);
            BuildDrawingTools();
        }

        private bool HighlightObject(string id)
        {
            if (!IsMapDraw())
            {
                return false;
            }

            var geoObject = _geoObjects.FirstOrDefault(x => x.Id == id);
            if (geoObject != null)
            {
                UpdateHighlightedObject?.Invoke(geoObject);
                return true;
            }

            return false;
        }

        private bool IsMapDraw()
        {
            // Drawing needs both the wrapper's draw flag and a positive embedded object id. The
            // method reads _geoJson, so it is only valid after a successful load.
            return _geoJson.IsDrawEnabled && _embeddedCoId > 0;
        }

        private void BuildDrawingTools()
        {
            // Each item stores IsChecked and IsEnabled as values at build time. That is why every
            // action that changes state calls BuildDrawingTools again.
            var tools = new List<HoverToolsItem>
            {
                new HoverToolsItem
                {
                    Type = HoverToolType.AddPoint,
                    IsEnabled = true,
                    IsChecked = _drawPointTool,
                    Action = () =>
                    {
                        // Turning the point tool on or off always switches the line tool off,
                        // clears the selection, and commits any line that is in progress.
                        _drawPointTool = !_drawPointTool;
                        _drawLineTool = false;
                        _geoJson.DeselectFeature();
                        _geoJson.ClearTarget();
                        UpdateHighlightedObject?.Invoke(null);
                        BuildDrawingTools();
                        FinishLineDrawing();
                    }
                },
                new HoverToolsItem
                {
                    Type = HoverToolType.AddLine,
                    IsEnabled = true,
                    IsChecked = _drawLineTool,
                    Action = () =>
                    {
                        _drawLineTool = !_drawLineTool;
                        _drawPointTool = false;
                        _geoJson.DeselectFeature();
                        _geoJson.ClearTarget();
                        UpdateHighlightedObject?.Invoke(null);
                        BuildDrawingTools();
                        // The line tool commits its line only when it is switched off. Switching
                        // it on starts a new line.
                        if (!_drawLineTool)
                        {
                            FinishLineDrawing();
                        }
                    }
                },
                new HoverToolsItem
                {
                    Type = HoverToolType.Remove,
                    IsEnabled = _geoJson?.SelectedFeatureId != null
                                && _geoJson?.SelectedVertexIndex == -1
                                && CanExecuteMapDrawAction(_geoJson.SelectedFeatureId),
                    IsChecked = false,
                    Action = async () =>
                    {
                        await DeleteSelectedFeature();
                        BuildDrawingTools();
                    }
                }
            };

            // A fourth tool that opens the long-press action menu is added only while a feature is
            // selected and at least one long-press action's condition passes.
            if (_geoJson.SelectedFeatureId != null
                && _actions.Any(x => IsValid(x, CustomActionType.MapLongPressed)))
            {
                tools.Add(new HoverToolsItem
                {
                    Type = HoverToolType.SelectedFeatureActions,
                    IsEnabled = true,
                    IsChecked = false,
                    Action = () =>
                    {
                        var items = _actions
                            .Where(x => IsValid(x, CustomActionType.MapLongPressed))
                            .Select(x => new MapActionItemContext(x.Id, GetLocalizedActionName(x), i => { ExecuteMapAction(i); }))
                            .ToList();

                        if (items.Count > 0)
                        {
                            ShowPopup?.Invoke(_geoJson.TouchCoordinates.Value, items);
                        }
                    }
                });
            }

            BuildHoverTools?.Invoke(tools);
        }

        private void FinishLineDrawing()
        {
            // The line is committed only when the appender reports a polyline. In every non-empty
            // case the preview is removed and the appender is reset.
            if (_lineAppender.IsEmpty())
            {
                return;
            }

            if (_lineAppender.HasPolyline())
            {
                // The committed feature reuses the appender's Id, then triggers the draw action
                // like a new point does.
                var polyline = AddGeoPolyline(_lineAppender.Id, _lineAppender.Coordinates);
                _geoObjects.Add(polyline);
                AddGeoJsonObject?.Invoke(polyline);
                ExecuteMapDrawAction();
            }

            RemoveGeoJsonObject?.Invoke(_lineAppender.Build());
            _lineAppender.Reset();
        }

        private GeoPolyline AddGeoPolyline(string id, IEnumerable<Coordinates> coordinates)
        {
            // GeoJSON positions are longitude then latitude, so each vertex is written as [lon,
            // lat], rounded to 8 places like points.
            var lineString = new LineString(coordinates.Select(x =>
                    new List<double>
                    {
                        Math.Round(x.Longitude, 8,
                            MidpointRounding.AwayFromZero),
                        Math.Round(x.Latitude, 8,
                            MidpointRounding.AwayFromZero)
                    }
                )
            );
            var feature = new Feature(lineString, new Dictionary<string, object>(_geoJson.GeoJsonObj.LineDefaults), id);
            _geoJson.AddOrUpdateFeature(feature);
            return new GeoPolyline(feature, lineString);
        }

        private async Task DeleteSelectedFeature()
        {
            StartLoading?.Invoke();
            // Deletion runs on a worker thread. The draw action runs after it whether or not
            // anything was deleted, and only then does loading stop.
            await Task.Run(DeleteSelectedFeatureSync);
            await ExecuteMapDrawAction();
            StopLoading?.Invoke();
        }

        private void DeleteSelectedFeatureSync()
        {
            try
            {
                var selectedFeatureId = _geoJson.SelectedFeatureId;
                // The map object is removed from the view and the list only when the wrapper
                // reports that the feature was deleted. Errors are shown and logged instead of
                // thrown.
                if (_geoJson.DeleteFeature(selectedFeatureId))
                {
                    var geoObject = _geoObjects.FirstOrDefault(x => x.Id == selectedFeatureId);
                    RemoveGeoJsonObject?.Invoke(geoObject);
                    _geoObjects.Remove(geoObject);
                }
            }
            catch (Exception e)
            {
                ShowError?.Invoke(e.Message);
                Logger.Error(e.Message + " " + e.StackTrace, e);
            }
        }

        private bool IsValid(CustomAction customAction, CustomActionType type)
        {
            // The type is checked first, so a condition script runs only for actions of the
            // requested type.
            return customAction.ActionType == type && CalculateScript(customAction.Condition);
        }

        private bool CalculateScript(string script)
        {
            // "true" and "false" are recognized in any letter case without running the engine, and
            // an empty script counts as true. A script that throws is logged and treated as false.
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
                return _js.CalculateFunction(script);
            }
            catch (Exception e)
            {
                Logger.Error($"Script = {script} throws {e.Message} {e.StackTrace}", e);
            }

            return false;
        }

        private string GetLocalizedActionName(CustomAction action)
        {
            // For example, action id 42 is looked up as "actions.42.name" in this object's
            // strings, with the action's own Name as the fallback.
            var localizationKey = $"actions.{action.Id}.name";
            return _l10NProvider.GetStringFor(_coId, localizationKey, action.Name);
        }

        private GeoObject MoveGeoObjectSync(string id, IList<Coordinates> coordinates)
        {
            // The wrapper is updated first. Then the cached object follows: a point takes the
            // first coordinate and a polyline takes the whole list. The result is null when the id
            // is unknown.
            _geoJson.UpdatePoints(id, coordinates);
            var geoObject = _geoObjects.FirstOrDefault(x => x.Id == id);
            if (geoObject != null)
            {
                switch (geoObject)
                {
                    case GeoPoint point:
                        point.Coordinates = coordinates[0];
                        break;
                    case GeoPolyline line:
                        line.Coordinates = coordinates;
                        break;
                }
            }

            return geoObject;
        }

        private async Task ExecuteMapDrawAction()
        {
            // The draw action is looked up among all model actions, not the filtered list, by
            // alias and a passing condition. The first match wins.
            var action = _modelActions
                .FirstOrDefault(x => x.Alias == "map_draw_mc" && CalculateScript(x.Condition));
            if (action == null)
            {
                ShowError?.Invoke(_l10NProvider.GetStringFor("action_not_found", "Action not found"));
                return;
            }

            await ExecuteMapAction(action);
            // The pending draw action is reset only after the action has finished.
            _geoJson.SetAction(MapDrawAction.None);
        }

        private async Task ExecuteMapAction(int actionId)
        {
            // Only actions in the filtered click and long-press list can be run by id. An unknown
            // id does nothing.
            var action = _actions.FirstOrDefault(x => x.Id == actionId);
            if (action != null)
            {
                await ExecuteMapAction(action);
            }
        }

        private async Task ExecuteMapAction(CustomAction action)
        {
            // Any running action is cancelled before this one starts. The work runs on a worker
            // thread, and ExecuteMapActionSync stops loading as well.
            CancelCurrentAction?.Invoke();
            StartLoading?.Invoke();
            await Task.Run(() => ExecuteMapActionSync(action));
            StopLoading?.Invoke();
        }

        private bool CanExecuteMapDrawAction(string featureId)
        {
            var feature = _geoJson.GetFeature(featureId);
            // The feature is read as a dictionary, and its nested "properties" map supplies the
            // "editable" value. A missing feature, map or key gives false.
            var properties = feature?.GetValueOrNull("properties") as IDictionary<string, object>;
            var editable = properties?.GetValueOrNull("editable")?.ToString();

            return editable is "free" or "associated";
        }

        private void ExecuteMapActionSync(CustomAction action)
        {
            try
            {
                Logger.Debug(
                    $"Perform execution of '{action.Name}' action with id '{action.Id}' and alias {action.Alias}");
                // The client script runs first. When it returns false, or the action is
                // client-only, the server part, the message and the redirect are all skipped.
                var closeImmediately = ExecuteClientPartForCustomAction(action);
                if (!closeImmediately)
                {
                    Logger.Debug("ExecuteClientPartForCustomAction return false");
                    return;
                }
                // CiId -1 runs the action without a specific record, in this map's object and
                // view.
                var actionParameters = new InstanceActionExecution
                {
                    CiId = -1,
                    CoId = _coId,
                    ActionId = action.Id,
                    ViewId = _viewId
                };
                var actionResult = _actionExecutionLogicFactory.Create()
                    .Execute(_js, action, actionParameters);

                Logger.Debug("Action execution result: " + JsonConvert.SerializeObject(actionResult));

                ShowMessageFrom(actionResult);
                RedirectBy(actionResult);
            }
            catch (Exception e)
            {
                ShowError?.Invoke(e.Message);
                Logger.Error(e.Message + " " + e.StackTrace, e);
            }
            finally
            {
                StopLoading?.Invoke();
            }
        }

        private void ShowMessageFrom(CustomActionResult actionResult)
        {
            if (actionResult.Message?.Value == null)
            {
                return;
            }

            // A missing type counts as "info". Info and warning go to ShowInfo and any other type
            // goes to ShowError, with an empty text replaced by a localized default. For example,
            // Type "error" with Value "" shows "Can't Execute Action".
            var messageType = actionResult.Message.Type ?? "info";
            if (Equals(messageType, "info") || Equals(messageType, "warning"))
            {
                ShowInfo?.Invoke(string.IsNullOrEmpty(actionResult.Message.Value)
                    ? _l10NProvider.GetStringFor("empty_msg", "Empty message")
                    : actionResult.Message.Value);
                return;
            }

            ShowError?.Invoke(string.IsNullOrEmpty(actionResult.Message.Value)
                ? _l10NProvider.GetStringFor("cant_execute_action", "Can't Execute Action")
                : actionResult.Message.Value);
        }

        private void RedirectBy(CustomActionResult actionResult)
        {
            switch (actionResult.Target)
            {
                case "form":
                    if (!string.IsNullOrEmpty(actionResult.Options))
                    {
                        // Options are a JSON object of strings. A "popup" value of "preview" or
                        // "full" opens a popup form, and that break leaves the whole switch. Any
                        // other value, or no options, falls through to OpenForm.
                        var options = JsonConvert.DeserializeObject<Dictionary<string, string>>(actionResult.Options);
                        if (options.ContainsKey("popup"))
                        {
                            if (options.TryGetValue("popup", out var popupValue))
                            {
                                if (popupValue.Equals("preview") || popupValue.Equals("full"))
                                {
                                    OpenFormPopup?.Invoke(actionResult.CoId, actionResult.Instance.CiId, actionResult.ViewId, actionResult.Instance, false);
                                    break;
                                }
                            }
                        }
                    }
                    OpenForm?.Invoke(actionResult.CoId, actionResult.Instance.CiId, actionResult.ViewId,
                        actionResult.Instance);
                    break;
                case "view":
                    OnActionResultViewReceived(actionResult.CoId, actionResult.ViewId, actionResult.Conditions, actionResult.MapLayers, actionResult.MapMode, actionResult.MapRecord, actionResult.FormMode);
                    break;
                case "back":
                    GoBack?.Invoke();
                    break;
                default:
                    // Any unrecognized target, including null (shown as 'null'), is reported as an
                    // error. "none" does nothing.
                    ShowError?.Invoke(
                        string.Format(_l10NProvider.GetStringFor("unknown_target", "Unknown target '{0}'"),
                            actionResult.Target ?? "null"));
                    break;
                case "none":
                    break;
            }
        }

        private bool ExecuteClientPartForCustomAction(CustomAction action)
        {
            if (action == null
                || string.IsNullOrEmpty(action.Script)
                || Equals(action.Script.ToLower(), "true"))
            {
                return true;
            }

            // The action script is placed inside a function that returns true when it runs to the
            // end. The script can return false earlier to stop the action. For example, "return
            // false" makes the whole check false.
            const string code = "customAction = function() {\n" +
                                "SCRIPT; \n" +
                                "return true;}; " +
                                "customAction();";
            var script = code.Replace("SCRIPT", action.Script);

            // ClientOnly is only consulted when a script is present. It then turns a passing
            // script into false, so the server part is skipped.
            return _js.CalculateFunction(script, false, true) && !action.ClientOnly;
        }

        private void OnActionResultViewReceived(
            int coId,
            int viewId,
            string conditions,
            string mapLayers,
            string mapMode,
            int mapRecord,
            FormModes formMode)
        {
            // Only the local view store is checked here, with no sync on a miss.
            var customView = _viewController.GetEntryBy(coId, viewId);
            if (customView == null)
            {
                Logger.Debug($"Action result view not found, id: {viewId}");
                ShowError?.Invoke(_l10NProvider.GetStringFor("view_not_found", "View not found"));
                return;
            }

            // Map views receive the extra map arguments. Other view types receive only the
            // conditions.
            if (customView.ViewType == CustomViewType.Map)
            {
                OpenMapView?.Invoke(coId, viewId, conditions, mapLayers, mapMode, mapRecord, formMode);
            }
            else
            {
                OpenView?.Invoke(coId, viewId, conditions);
            }
        }

        /// <summary>
        /// Orders strings one character at a time. Symbols come before digits, and digits before
        /// letters. Null or whitespace-only strings come first, and when one string is a prefix of
        /// the other, the shorter one comes first.
        /// </summary>
        private class StringComparator: IComparer<string>
       {
           public int Compare(string s1, string s2)
           {
               if (ReferenceEquals(s1, s2)) return 0;
               if (string.IsNullOrWhiteSpace(s1)) return -1;
               if (string.IsNullOrWhiteSpace(s2)) return 1;

               var len1 = s1.Length;
               var len2 = s2.Length;
               var minLen = Math.Min(len1, len2);

               for (var i = 0; i < minLen; i++)
               {
                   var ch1 = s1[i];
                   var ch2 = s2[i];
                   if (ch1 == ch2) continue;

                   // The digits and letters are considered priority over special characters
                   // and must be considered using special rules
                   var pos1 = GetCharGroupPosition(ch1);
                   var pos2 = GetCharGroupPosition(ch2);

                   if (pos1 != pos2)
                       return pos1 - pos2;

                   var isUp1 = char.IsUpper(ch1);
                   var isUp2 = char.IsUpper(ch2);

                   // Within letters of different case the result is reversed, so lowercase sorts
                   // before uppercase. For example, 'a' (97) against 'B' (66) returns 66 - 97 =
                   // -31. Same-case letters, digits and symbols compare by character code.
                   if (pos1 != CharGroup.Letters || isUp1 == isUp2)
                       return ch1 - ch2;

                   return ch2 - ch1;
               }

               return len1 - len2;
           }

           private enum CharGroup
           {
               Symbols = 0,
               Digits = 1,
               Letters = 2,
           }

           private static CharGroup GetCharGroupPosition(char ch)
           {
               if (char.IsDigit(ch))
                   return CharGroup.Digits;

               if (char.IsLetter(ch))
                   return CharGroup.Letters;

               return CharGroup.Symbols;
           }
       }
    }
}
