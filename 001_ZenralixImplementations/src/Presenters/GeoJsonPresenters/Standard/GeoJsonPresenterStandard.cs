/*
 * Turns the GeoJSON feature collections held by a business logic object into map objects and
 * legend entries, and handles the taps, long presses and drags that come back from the map view.
 * RequestGeoJsonObjects loads the data, resolves the field, appearance, privilege, permissions and
 * script environment for the custom object, then RedrawGeoObjects rebuilds `_geoObjects` and
 * `_legendItems`. After association, removal, merge, break or sync, the business logic calls back
 * through the contract methods, which redraw from its current collections. A point tool and a line
 * tool let the user draw, and SendChangesOnPortal writes the drawn geometry back into the
 * collections and saves it. View objects are matched to business-logic elements by CollectionId
 * plus Index, where Index is the feature's position in its collection.
 */
using GeoJson.Net;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;
using Zenralix.Interfaces.Components.Custom.Appearances.Controllers;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Resources.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Privileges.Controllers;
using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Presenters.GeoJsonPresenters;
using Zenralix.Interfaces.Presenters.GeoJsonPresenters.Beans;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zenralix.Implementations.Presenters.GeoJsonPresenters.Standard
{
    /// <summary>
    /// Serves both as the presenter the view calls and as the contract the business logic calls
    /// back. The view is reached only through the delegate properties, and each of them is
    /// null-checked before use. Several handlers run inside Task.Factory.StartNew, so the shared
    /// lists and the selection are touched both from the caller's thread and from those tasks.
    /// </summary>
    public class GeoJsonPresenterStandard : IGeoJsonPresenter, IGeoJsonBusinessLogicContract
    {
        /// <summary>
        /// One logger shared by every instance; each caught exception is logged with its message
        /// and stack trace.
        /// </summary>
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<GeoJsonPresenterStandard>();

        /// <summary>
        /// Used when a feature or collection lacks the id-like property being read, and as the "no
        /// vertex chosen" index for long presses on a polyline.
        /// </summary>
        private const int DefaultId = -1;
        /// <summary>
        /// Legend id of the row that gathers points from collections without a "name" property;
        /// OnLegendItemsSwitched and UpdateFreePointsCount look that row up by this id.
        /// </summary>
        private const int FreePointsId = -33;
        /// <summary>
        /// Legend id of the row that gathers polylines from collections without a "name" property.
        /// </summary>
        private const int FreeLinesId = -44;
        /// <summary>
        /// Colour used when neither the feature, its collection nor the appearance supplies one.
        /// </summary>
        private const string DefaultColorHex = "#666666";

        /// <summary>
        /// Keys looked up in the Properties dictionaries of features and feature collections; the
        /// lookups are exact string matches.
        /// </summary>
        private const string CheckedKey = "checked";
        private const string IdKey = "id";
        private const string CoIdKey = "co_id";
        private const string FcIdKey = "fc_id";
        private const string DataIdKey = "data_id";
        private const string DataParentKey = "data_parent";
        private const string DataParentsKey = "data_parents";
        private const string DataChildrenKey = "data_children";
        private const string NameKey = "name";
        private const string TypeKey = "type";
        private const string StrokeKey = "stroke";
        private const string StrokeDashArrayKey = "stroke-dasharray";
        private const string FillKey = "fill";
        private const string MarkerColorKey = "marker-color";
        private const string MarkerSymbolKey = "marker-symbol";
        private const string FlashingKey = "flashing";
        private const string LinkKey = "link";
        private const string PermissionsKey = "permissions";

        /// <summary>
        /// Fixed names shown for the two free legend rows; they are not run through the
        /// localisation provider.
        /// </summary>
        private const string DefaultFreePointsCollectionName = "Free points";
        private const string DefaultFreeLinesCollectionName = "Free lines";

        /// <summary>
        /// Value of the "type" property that marks the collection receiving drawn points and lines;
        /// IsDrawingType compares it without regard to case.
        /// </summary>
        private const string FeatureTypeDrawing = "drawing";

        private readonly IGeoJsonBusinessLogic _businessLogic;
        private readonly IGeoJsonController _geoJsonController;
        private readonly ICustomFieldController _fieldController;
        private readonly ICustomAppearanceController _appearanceController;
        private readonly ICustomPermissionController _permissionController;
        private readonly ICustomPrivilegeController _privilegesController;
        private readonly IL10NProvider _l10NProvider;

        /// <summary>
        /// Builds `_js` again for every custom object that is opened.
        /// </summary>
        private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
        /// <summary>
        /// Evaluates permission rules in HasPermissionForUpdate. It stays null until
        /// SetupJsEnvironment has run, so any permission check before the first load has nothing to
        /// evaluate with.
        /// </summary>
        private IJsEnvironment _js;

        /// <summary>
        /// Per-request state, all of it replaced by RequestGeoJsonObjects each time an object is
        /// opened.
        /// </summary>
        private int _dataId;
        private bool _isReadOnly;
        private bool _isReadOnlyPrivilege;
        private ICustomFieldGeoJson _field;
        private CustomAppearance _currentAppearance;
        private IList<CustomPermission> _permissions;

        /// <summary>
        /// Rebuilt by RedrawGeoObjects and grown by the drawing tools. The same list instance is
        /// handed to DrawGeoJsonObjects, so the view sees later changes to it.
        /// </summary>
        private readonly IList<GeoObject> _geoObjects = new List<GeoObject>();
        /// <summary>
        /// Rebuilt on every redraw. Its Checked flags survive a redraw but not a new
        /// RequestGeoJsonObjects call, which clears it first.
        /// </summary>
        private readonly IList<GeoLegendItem> _legendItems = new List<GeoLegendItem>();

        /// <summary>
        /// Tool flags toggled by the hover tool buttons. Each button turns the other tool off, so
        /// at most one of them is on.
        /// </summary>
        private bool _drawLineTool;
        private bool _drawPointTool;
        /// <summary>
        /// The object whose context view is shown. While the line tool is on, it is the polyline
        /// being drawn, and further taps add vertices to it.
        /// </summary>
        private GeoObject _selectedGeoObject;

        public GeoJsonPresenterStandard(
            IGeoJsonBusinessLogic businessLogic,
            IGeoJsonController geoJsonController,
            ICustomFieldController fieldController,
            ICustomAppearanceController appearanceController,
            ICustomPermissionController permissionController,
            ICustomPrivilegeController privilegesController,
            IJsEnvironmentBuilder jsEnvironmentBuilder,
            IL10NProvider l10NProvider)
        {
            _businessLogic = businessLogic;
            // Registers this instance for the business logic's callbacks before any request is
            // made, so the confirm, failure and redraw callbacks below have somewhere to land.
            _businessLogic.SetContract(this);

            _geoJsonController = geoJsonController;
            _fieldController = fieldController;
            _appearanceController = appearanceController;
            _permissionController = permissionController;
            _privilegesController = privilegesController;
            _jsEnvironmentBuilder = jsEnvironmentBuilder;
            _l10NProvider = l10NProvider;
        }
        #region IGeoJsonPresenter implementation

        /// <summary>
        /// False while a line is being drawn, for Rectangle fields, under a read-only flag or
        /// privilege, or when the update rule fails. HasPermissionForUpdate checks the selected
        /// object's own rule first, so the answer can change with the selection.
        /// </summary>
        public bool CanEditGeoObject
        {
            get
            {
                return
                    !_isReadOnly &&
                    !_isReadOnlyPrivilege &&
                    !Equals(_field.GeoJsonType, CustomFieldGeoJsonType.Rectangle) &&
                    HasPermissionForUpdate() &&
                    !_drawLineTool;
            }
        }

        /// <summary>
        /// Delegates the view assigns. Every call site uses ?.Invoke, so an unassigned delegate
        /// just skips that effect.
        /// </summary>
        public Action StartLoading { get; set; }
        public Action StopLoading { get; set; }
        public Action<string> ShowInfoToast { get; set; }
        public Action<IList<GeoObject>> DrawGeoJsonObjects { get; set; }
        public Action<IList<GeoObject>> UpdateGeoJsonObjects { get; set; }
        public Action<GeoObject> RemoveGeoJsonObject { get; set; }
        public Action<IList<GeoLegendItem>> BuildLegendItems { get; set; }
        public Action<IList<HoverToolsItem>> BuildHoverTools { get; set; }
        public Action<GeoObjectContextItem> ShowContextView { get; set; }
        public Action HideContextView { get; set; }
        public Action<string, Action, Action> ConfirmAction { get; set; }
        public Action<Coordinates, IList<GeoObjectContextActionItem>> ShowPopup { get; set; }
        public Action<int, GeoJSONObjectType, bool> OpenAssociation { get; set; }
        public Action<int, int> OpenQuickAssociation { get; set; }
        public Action<int, int, int> OpenAssociationForm { get; set; }
        public Action<int, int, Action> OpenForm { get; set; }
        /// <summary>
        /// Gives the touch radius in metres at a coordinate. When it is unset, every hit test uses
        /// double.MaxValue, so any point counts as touched.
        /// </summary>
        public Func<Coordinates, double> TouchDiameterInMetersFrom { get; set; }
        /// <summary>
        /// Distance from a coordinate to a polyline. When it is unset, the distance is
        /// double.MaxValue, which can never beat the starting closest distance in HandleTap, so no
        /// line is picked.
        /// </summary>
        public Func<IList<Coordinates>, Coordinates, double> DistanceToPoint { get; set; }
        /// <summary>
        /// Closest coordinate on a polyline. When it is unset, GetClosestCoordsToPolyline falls
        /// back to the tap coordinate.
        /// </summary>
        public Func<IList<Coordinates>, Coordinates, Coordinates> ClosestPointToPoint { get; set; }

        /// <summary>
        /// Runs the whole load on a background task, and the order of steps matters. LoadGeoJson
        /// must fill the collections before RedrawGeoObjects reads them. SetupField must come
        /// before SetupAppearance, which reads `_field.AppearanceId`. Permissions and `_js` must
        /// exist before the redraw, because BuildDrawingToolsIfNeed evaluates the update rule. Any
        /// exception is logged and swallowed, and StopLoading still runs.
        /// </summary>
        public void RequestGeoJsonObjects(int id, int coId, int ciId, int fieldId, bool isReadOnly)
        {
            Task.Factory.StartNew(() =>
            {
                StartLoading?.Invoke();
                try
                {
                    _dataId = id;
                    _isReadOnly = isReadOnly;
                    // Turns both tools off and clears the legend, so nothing from a previously
                    // opened object carries over into this one.
                    _drawLineTool = false;
                    _drawPointTool = false;
                    // With the old legend gone, RedrawGeoObjects falls back to the appearance and
                    // collection defaults for the Checked flags.
                    _legendItems.Clear();

                    _businessLogic.LoadGeoJson(id, coId, ciId, fieldId);

                    SetupField(coId, fieldId);
                    SetupAppearance(coId);
                    SetupPrivileges(coId);
                    SetupPermissions(coId);
                    SetupJsEnvironment(coId);
                    RedrawGeoObjects();
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message + " " + e.StackTrace, e);
                }
                finally
                {
                    StopLoading?.Invoke();
                }
            });
        }

        /// <summary>
        /// Works in two passes on a background task. The first pass sets each object's IsEnabled
        /// from its own collection's legend row, and records the result of every link polyline by
        /// DataId. The second pass turns off children whose parent link is off.
        /// </summary>
        public void OnLegendItemsSwitched(IList<GeoLegendItem> legendItems)
        {
            Task.Factory.StartNew(() =>
            {
                StartLoading?.Invoke();

                var geoObjectGroup = new Dictionary<int, bool>();
                foreach (var geoObject in _geoObjects)
                {
                    // Looks for the object's collection row first. If there is none, it uses the
                    // free points row for points and the free lines row for everything else, and
                    // if that is missing too, the object is disabled.
                    geoObject.IsEnabled =
                        legendItems.FirstOrDefault(
                            x => x.Id == Convert.ToInt32(geoObject.CollectionId))?.Checked ??
                        legendItems.FirstOrDefault(
                            x => x.Id == Convert.ToInt32(geoObject is GeoPoint ? FreePointsId : FreeLinesId))?.Checked ??
                        false;

                    // Dictionary.Add throws if two link polylines share a DataId, which ends this
                    // task before the objects are drawn.
                    if ((geoObject as GeoPolyline)?.IsLink ?? false)
                    {
                        geoObjectGroup.Add(geoObject.DataId, geoObject.IsEnabled);
                    }
                }
                foreach (var geoObject in _geoObjects)
                {
                    // A point is enabled only if every parent link it lists that is known here is
                    // enabled. For example, with DataParents [5, 7], link 5 on and link 7 off, the
                    // point ends up disabled even when its own legend row is checked. Parent ids
                    // with no recorded link are ignored.
                    if (geoObject is GeoPoint point && point.DataParents?.Length > 0)
                    {
                        foreach (var d in point.DataParents)
                        {
                            if (geoObjectGroup.TryGetValue(d, out var isEnabled))
                            {
                                geoObject.IsEnabled &= isEnabled;
                            }
                        }
                        // Points are handled completely above, so they skip the polyline branch.
                        continue;
                    }
                    // Polylines without a data_parent property hold DefaultId (-1), so the `> 0`
                    // test leaves them unchanged.
                    if (geoObject is GeoPolyline polyline && polyline.DataParent > 0)
                    {
                        if (geoObjectGroup.TryGetValue(polyline.DataParent, out var isEnabled))
                        {
                            geoObject.IsEnabled &= isEnabled;
                        }
                    }
                }

                // Redraws the whole list. If an exception is thrown above, neither this call nor
                // StopLoading is reached.
                DrawGeoJsonObjects?.Invoke(_geoObjects);

                StopLoading?.Invoke();
            });
        }

        /// <summary>
        /// Picks one of three behaviours. With the point tool on, the tap adds a point. With the
        /// line tool on, it adds a vertex to the selected line. Otherwise it hit-tests and selects.
        /// Any earlier selection is cleared first, except in line mode, where the selection is the
        /// line being drawn.
        /// </summary>
        public void HandleTap(Coordinates coords)
        {
            Logger.Debug("Handle tap");
            if (_drawPointTool)
            {
                UnselectGeoObjectIfNeed();
                Logger.Debug("Add new drawing point");
                AddNewDrawingPoint(coords);
            }
            else if (_drawLineTool)
            {
                Logger.Debug("Add new drawing line point");
                AddNewDrawingLinePoint(_selectedGeoObject, coords);
            }
            else
            {
                UnselectGeoObjectIfNeed();
                var closestDistance = double.MaxValue;
                // Computed once per tap at the tap position and used for both points and lines.
                var touchDiameterInMetersFrom = TouchDiameterInMetersFrom?.Invoke(coords) ?? double.MaxValue;
                GeoPolyline selectedLine = null;
                GeoPoint selectedPoint = null;

                foreach (var geoObject in _geoObjects)
                {
                    if (geoObject is GeoPoint point)
                    {
                        // Every point within the radius overwrites `selectedPoint`, so the last
                        // matching point in list order wins, not the nearest one.
                        if (touchDiameterInMetersFrom >= PositioningExtension.DeterminingDistances(point.Coordinates, coords))
                        {
                            selectedPoint = point;
                        }
                        continue;
                    }

                    if (geoObject is GeoPolyline polyline)
                    {
                        var distanceToPoint = DistanceToPoint?.Invoke(polyline.Coordinates, coords) ?? double.MaxValue;
                        // Keeps only the nearest polyline. Whether it lies within the touch radius
                        // is checked after the loop.
                        if (distanceToPoint >= closestDistance)
                        {
                            continue;
                        }
                        closestDistance = distanceToPoint;
                        selectedLine = polyline;
                    }
                }

                // Points take priority over lines. For example, with a 10 m radius, a point 9 m
                // away is selected even if a line passes 1 m from the tap.
                if (selectedPoint != null)
                {
                    Logger.Debug("Select geo point");
                    SelectGeoObject(selectedPoint);
                }
                // The nearest line is selected only when it lies within the radius. For example,
                // with a 10 m radius and lines at 12 m and 15 m, nothing is selected.
                if (selectedPoint == null && closestDistance <= touchDiameterInMetersFrom && selectedLine != null)
                {
                    Logger.Debug("Select geo polyline");
                    SelectGeoObject(selectedLine);
                }
            }
        }

        /// <summary>
        /// Opens an action pop-up for the current selection. It does nothing while a drawing tool
        /// is on. When the object is read-only or nothing is selected, it behaves exactly like a
        /// tap, and it also falls back to a tap when the press lands on no selected object.
        /// </summary>
        public void HandleLongPress(Coordinates coords)
        {
            Logger.Debug("Handle long press");
            if (_drawPointTool || _drawLineTool)
            {
                return;
            }
            if (_isReadOnly || _selectedGeoObject == null)
            {
                HandleTap(coords);
                return;
            }
            var touchDiameterInMetersFrom = TouchDiameterInMetersFrom?.Invoke(coords) ?? double.MaxValue;
            // Only points that are already selected are considered, so the first long press on an
            // object selects it and the second one opens the pop-up.
            foreach (var geoObject in _geoObjects.Where(x => x.IsSelected).OfType<GeoPoint>())
            {
                if (touchDiameterInMetersFrom >= PositioningExtension.DeterminingDistances(geoObject.Coordinates, coords))
                {
                    Logger.Debug("Invoke showing of pop-up");
                    ShowPopup?.Invoke(geoObject.Coordinates, GetContextItemActions(geoObject.Coordinates, geoObject));
                    return;
                }
            }
            // Link polylines never get a pop-up; only selected ordinary polylines within the touch
            // radius do.
            foreach (var geoObject in _geoObjects.OfType<GeoPolyline>().Where(x => x.IsSelected && !x.IsLink))
            {
                var distanceToPoint = DistanceToPoint?.Invoke(geoObject.Coordinates, coords) ?? double.MaxValue;
                if (!(distanceToPoint <= touchDiameterInMetersFrom))
                {
                    continue;
                }
                // Returns the index of the first vertex closer than the radius, or DefaultId. That
                // index decides whether the pop-up is anchored on a vertex or on the nearest point
                // of the line.
                var selectedChildPointIndex = CheckIsChildPointSelected(geoObject, coords, touchDiameterInMetersFrom);
                Logger.Debug("Invoke showing of pop-up");
                var closestCoordsToPolyline = GetClosestCoordsToPolyline(geoObject, coords, selectedChildPointIndex);
                ShowPopup?.Invoke(closestCoordsToPolyline, GetContextItemActions(closestCoordsToPolyline, geoObject, selectedChildPointIndex));
                return;
            }
            HandleTap(coords);
        }

        /// <summary>
        /// Copies the dragged coordinates into the matching local objects, found by CollectionId
        /// and Index, so that later hit tests use the new positions. It then passes every dragged
        /// element to the business logic's Move, including elements with no local match.
        /// </summary>
        public void OnDrag(IList<GeoObject> geoObjects)
        {
            var geoJsonElements = new List<GeoJsonElement>();
            foreach (var geoObject in geoObjects)
            {
                if (geoObject is GeoPoint geoPoint)
                {
                    if (_geoObjects.FirstOrDefault(x => x.CollectionId == geoPoint.CollectionId && x.Index == geoPoint.Index) is GeoPoint p)
                    {
                        p.Coordinates = geoPoint.Coordinates;
                    }
                    geoJsonElements.Add(new GeoJsonPoint
                    {
                        CollectionId = geoPoint.CollectionId,
                        Index = geoPoint.Index,
                        Coordinates = geoPoint.Coordinates
                    });
                }
                else if (geoObject is GeoPolyline geoPolyline)
                {
                    if (_geoObjects.FirstOrDefault(x => x.CollectionId == geoPolyline.CollectionId && x.Index == geoPolyline.Index) is GeoPolyline p)
                    {
                        p.Coordinates = geoPolyline.Coordinates;
                    }
                    geoJsonElements.Add(new GeoJsonPolyline
                    {
                        CollectionId = geoPolyline.CollectionId,
                        Index = geoPolyline.Index,
                        Points = geoPolyline.Coordinates
                    });
                }
            }
            _businessLogic.Move(geoJsonElements);
        }

        /// <summary>
        /// Turns the view's two-callback confirmation into the business logic's single
        /// Action&lt;bool&gt;. If ConfirmAction is unassigned, `onConfirm` is never called.
        /// </summary>
        public void ConfirmForceAssociate(string message, Action<bool> onConfirm)
        {
            ConfirmAction?.Invoke(message, () => onConfirm(true), () => onConfirm(false));
        }

        public void AssociationFailed(string errorMsg)
        {
            ShowInfoToast?.Invoke(errorMsg);
        }

        public void AssociationCancelled()
        {
            ShowInfoToast?.Invoke(_l10NProvider.GetStringFor("association_was_cancelled", "Association was cancelled"));
        }

        /// <summary>
        /// Hides the context view and redraws on a background task. The redraw reads
        /// `_businessLogic.FeatureCollections` and clears the selection, which is why the context
        /// view for the old selection is hidden first.
        /// </summary>
        public void Associated(IList<FeatureCollection> featureCollections)
        {
            Task.Factory.StartNew(() =>
            {
                HideContextView?.Invoke();
                StartLoading?.Invoke();

                RedrawGeoObjects();

                StopLoading?.Invoke();
            });
        }

        /// <summary>
        /// Same yes/no bridge as ConfirmForceAssociate; without a ConfirmAction delegate there is
        /// no answer.
        /// </summary>
        public void ConfirmRemoveAssociation(string message, Action<bool> onConfirm)
        {
            ConfirmAction?.Invoke(message, () => onConfirm(true), () => onConfirm(false));
        }

        public void RemoveAssociationFailed(string errorMsg)
        {
            ShowInfoToast?.Invoke(errorMsg);
        }
        public void RemoveAssociationCancelled()
        {
            ShowInfoToast?.Invoke(_l10NProvider.GetStringFor("remove_association_was_cancelled", "Remove association was cancelled"));
        }
        /// <summary>
        /// Redraws from the business logic's collections after a removal, in the same way
        /// Associated does.
        /// </summary>
        public void AssociationRemoved(IList<FeatureCollection> featureCollections)
        {
            Task.Factory.StartNew(() =>
            {
                HideContextView?.Invoke();
                StartLoading?.Invoke();

                RedrawGeoObjects();

                StopLoading?.Invoke();
            });
        }

        /// <summary>
        /// Same yes/no bridge for removing an object from the map.
        /// </summary>
        public void ConfirmRemoveFromMap(string message, Action<bool> onConfirm)
        {
            ConfirmAction?.Invoke(message, () => onConfirm(true), () => onConfirm(false));
        }

        public void RemoveFromMapFailed(string errorMsg)
        {
            ShowInfoToast?.Invoke(errorMsg);
        }

        public void RemoveFromMapCancelled()
        {
            ShowInfoToast?.Invoke(_l10NProvider.GetStringFor("remove_from_map_was_cancelled", "Remove from map was cancelled"));
        }
        /// <summary>
        /// Redraws after an object is removed from the map; the new selection starts empty.
        /// </summary>
        public void RemovedFromMap(IList<FeatureCollection> featureCollections)
        {
            Task.Factory.StartNew(() =>
            {
                HideContextView?.Invoke();
                StartLoading?.Invoke();

                RedrawGeoObjects();

                StopLoading?.Invoke();
            });
        }

        public void MoveFailed(string errorMsg)
        {
            ShowInfoToast?.Invoke(errorMsg);
        }

        /// <summary>
        /// Runs after a successful move. It refreshes the context view of the still-selected object
        /// and then tries to snap the moved free line onto another free line. Only lines with
        /// IsDefault set take part, and nothing happens when no object is selected.
        /// </summary>
        public void Moved(IList<FeatureCollection> featureCollections)
        {
            if (_selectedGeoObject == null)
            {
                return;
            }
            OnSelected(_selectedGeoObject);
            // Takes the first free polyline that is selected or linked with the selection as the
            // line that was moved.
            var blockPolyWay = _geoObjects
                .OfType<GeoPolyline>()
                .FirstOrDefault(x => x.IsDefault && (x.IsSelected || x.IsLinkedWithSelected));
            if (blockPolyWay == null)
            {
                return;
            }
            // The snap radius is measured once, at the moved line's last vertex, and is reused for
            // all four endpoint comparisons.
            var touchDiameterInMetersFrom = TouchDiameterInMetersFrom?.Invoke(blockPolyWay.Coordinates.LastOrDefault()) ?? double.MaxValue;
            // ToList takes a snapshot of the candidates, so the merge callback cannot change the
            // sequence being looped over. Lines that are part of the selection are left out, so
            // the moved line never merges with itself.
            foreach (var geoObject in _geoObjects.OfType<GeoPolyline>().Where(x => x.IsDefault && !x.IsSelected && !x.IsLinkedWithSelected).ToList())
            {
                // The endpoint pairs are tried in this order, and the first one within range
                // decides the MergeWay (the moved line's end, then the other line's end). Only one
                // merge happens per move.
                if (touchDiameterInMetersFrom >= PositioningExtension.DeterminingDistances(blockPolyWay.Coordinates.FirstOrDefault(), geoObject.Coordinates.FirstOrDefault()))
                {
                    _businessLogic.MergeSelectedWith(GetGeoJsonElement(geoObject), MergeWay.StartOfSelectedToStartsOfThis);
                    return;
                }
                if (touchDiameterInMetersFrom >= PositioningExtension.DeterminingDistances(blockPolyWay.Coordinates.FirstOrDefault(), geoObject.Coordinates.LastOrDefault()))
                {
                    _businessLogic.MergeSelectedWith(GetGeoJsonElement(geoObject), MergeWay.StartOfSelectedToEndsOfThis);
                    return;
                }
                if (touchDiameterInMetersFrom >= PositioningExtension.DeterminingDistances(blockPolyWay.Coordinates.LastOrDefault(), geoObject.Coordinates.FirstOrDefault()))
                {
                    _businessLogic.MergeSelectedWith(GetGeoJsonElement(geoObject), MergeWay.EndOfSelectedToStartsOfThis);
                    return;
                }
                if (touchDiameterInMetersFrom >= PositioningExtension.DeterminingDistances(blockPolyWay.Coordinates.LastOrDefault(), geoObject.Coordinates.LastOrDefault()))
                {
                    _businessLogic.MergeSelectedWith(GetGeoJsonElement(geoObject), MergeWay.EndOfSelectedToEndsOfThis);
                    return;
                }
            }
        }

        public void BreakFailed(string errorMsg)
        {
            ShowInfoToast?.Invoke(errorMsg);
        }

        public void Broken(IList<FeatureCollection> featureCollections)
        {
            Task.Factory.StartNew(() =>
            {
                HideContextView?.Invoke();
                StartLoading?.Invoke();

                RedrawGeoObjects();

                StopLoading?.Invoke();
            });
        }

        public void ShowError(string errorMessage)
        {
            ShowInfoToast?.Invoke(errorMessage);
        }

        public void ConfirmMerge(string question, Action<bool> onConfirm)
        {
            ConfirmAction?.Invoke(question, () => onConfirm(true), () => onConfirm(false));
        }

        public void MergeFailed(string errorMsg)
        {
            ShowInfoToast?.Invoke(errorMsg);
        }

        public void MergeCancelled()
        {
            Logger.Debug("Merge was cancelled");
        }

        public void Merged(IList<FeatureCollection> featureCollections)
        {
            Task.Factory.StartNew(() =>
            {
                HideContextView?.Invoke();
                StartLoading?.Invoke();

                RedrawGeoObjects();

                StopLoading?.Invoke();
            });
        }

        public void SyncedGeoJson()
        {
            Task.Factory.StartNew(() =>
            {
                HideContextView?.Invoke();
                StartLoading?.Invoke();

                RedrawGeoObjects();

                StopLoading?.Invoke();
            });
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Looks the field up in the local model first. Only when it is missing does it sync the
        /// fields of this custom object and try once more. A field that is still missing is logged
        /// and left null, which makes SetupAppearance do nothing.
        /// </summary>
        private void SetupField(int coId, int fieldId)
        {
            _field = _fieldController.GetModel().GetCustomFieldBy(coId, fieldId) as ICustomFieldGeoJson;
            if (_field != null)
            {
                return;
            }
            _fieldController.SyncFieldsForSync(coId);
            _field = _fieldController.GetModel().GetCustomFieldBy(coId, fieldId) as ICustomFieldGeoJson;
            if (_field == null)
            {
                Logger.Error($"Field with id = '{fieldId}' and coId = '{coId}' is null");
            }
        }

        /// <summary>
        /// Uses the same look-up, sync and retry pattern for the appearance. If it stays null, the
        /// free legend rows and free objects use DefaultColorHex, the default icons and an empty
        /// dash array.
        /// </summary>
        private void SetupAppearance(int coId)
        {
            if (_field == null)
            {
                return;
            }
            Logger.Debug("Setup Appearance");
            _currentAppearance = _appearanceController.GetEntryBy(coId, _field.AppearanceId);
            if (_currentAppearance != null)
            {
                return;
            }
            _appearanceController.SyncForCoBySync(coId);
            _currentAppearance = _appearanceController.GetEntryBy(coId, _field.AppearanceId);
            if (_currentAppearance == null)
            {
                Logger.Debug($"Appearance with id = '{_field.AppearanceId}' and coId = '{coId}' is null");
            }
        }

        /// <summary>
        /// With no privilege entry, both comparisons are false, so privileges alone do not make the
        /// object read-only.
        /// </summary>
        private void SetupPrivileges(int coId)
        {
            var privilege = _privilegesController.GetCustomPrivilegeBy(coId);
            // Read and Hide privileges both mean read-only; set anew for every object opened.
            _isReadOnlyPrivilege = Equals(privilege?.Privilege, PrivilegeType.Read) || Equals(privilege?.Privilege, PrivilegeType.Hide);
        }

        /// <summary>
        /// An empty permission list triggers one sync and a re-read. An empty result after that
        /// means no rules, and HasPermissionForUpdate then allows updates.
        /// </summary>
        private void SetupPermissions(int coId)
        {
            _permissions = _permissionController.GetEntriesBy(coId);
            if (_permissions.Count > 0)
            {
                return;
            }
            _permissionController.SyncForCoBySync(coId);
            _permissions = _permissionController.GetEntriesBy(coId);
        }

        /// <summary>
        /// Scopes the script environment to this custom object and to the drawing-tool UI type
        /// before rules are evaluated in it.
        /// </summary>
        private void SetupJsEnvironment(int coId)
        {
            var configuration = _jsEnvironmentBuilder.GetEmptyConfiguration().SetCustomObjectId(coId).SetUiType("drawing tool");
            _js = _jsEnvironmentBuilder.Build(configuration);
        }

        /// <summary>
        /// Rebuilds every map object and legend row from the business logic's current collections.
        /// It clears the selection first, because selected objects are replaced by new instances.
        /// </summary>
        private void RedrawGeoObjects()
        {
            _selectedGeoObject = null;
            _geoObjects.Clear();
            // Keeps a copy of the legend so the user's Checked choices, matched by legend Id,
            // survive the rebuild.
            var oldLegendItems = _legendItems.ToList();
            _legendItems.Clear();
            // The two free rows always exist. Their Checked flag comes from the previous legend if
            // it was there, otherwise from the appearance's default rule.
            var legendItemForDefaultPoints = new GeoLegendItem
            {
                Id = FreePointsId,
                Name = GetFreePointsName(),
                Checked = oldLegendItems.FirstOrDefault(x => x.Id == FreePointsId)?.Checked ?? IsFreePointsChecked(),
                Color = GetFreePointsColor(),
                Icon = GetFreePointsIcon()
            };
            var legendItemForDefaultLines = new GeoLegendItem
            {
                Id = FreeLinesId,
                Name = GetFreeLinesName(),
                Checked = oldLegendItems.FirstOrDefault(x => x.Id == FreeLinesId)?.Checked ?? IsFreeLinesChecked(),
                Color = GetFreeLinesColor(),
                Icon = GetFreeLinesIcon(),
                DashedArray = GetFreeLinesDashedArray()
            };
            // Each collection with a "name" property gets its own legend row. Collections without
            // one have their features counted and styled as free points or free lines.
            foreach (var featureCollection in _businessLogic.FeatureCollections)
            {
                var newLegendItem = NewLegendItem(featureCollection);
                if (newLegendItem != null)
                {
                    // A row's Checked flag from before the rebuild wins over the value in the
                    // collection's "checked" property.
                    newLegendItem.Checked = oldLegendItems.FirstOrDefault(x => x.Id == newLegendItem.Id)?.Checked ?? newLegendItem.Checked;
                }
                // Counts every feature, including the geometry types that are skipped, so Index
                // always equals the feature's position in `featureCollection.Features`.
                // SendChangesOnPortal and GetGeoObject depend on that.
                var index = 0;
                foreach (var feature in featureCollection.Features)
                {
                    var isCollectionEnabled = false;
                    // Only Point and LineString features become map objects; the other listed
                    // GeoJSON types are passed over without a count.
                    switch (feature.Geometry.Type)
                    {
                        case GeoJSONObjectType.MultiPoint:
                        case GeoJSONObjectType.MultiLineString:
                        case GeoJSONObjectType.Polygon:
                        case GeoJSONObjectType.MultiPolygon:
                        case GeoJSONObjectType.GeometryCollection:
                        case GeoJSONObjectType.Feature:
                        case GeoJSONObjectType.FeatureCollection:
                            break;
                        case GeoJSONObjectType.Point:
                            // The count goes up before the object is created, so a feature whose
                            // creation throws is still counted in the legend.
                            IncreasePointCount(newLegendItem, legendItemForDefaultPoints);
                            if (feature.Geometry is Point point)
                            {
                                // `&&` binds tighter than `||`, so a named collection uses its own
                                // row and an unnamed one uses the free points row. For example, an
                                // unchecked named row disables its points even when the free row
                                // is checked.
                                isCollectionEnabled = newLegendItem != null && newLegendItem.Checked || newLegendItem == null && legendItemForDefaultPoints.Checked;
                                try
                                {
                                    // The last argument marks points from unnamed collections as
                                    // free, which makes them take the appearance's colour and
                                    // icon.
                                    _geoObjects.Add(CreateGeoPoint(featureCollection, feature, point, index, isCollectionEnabled, newLegendItem == null));
                                }
                                catch (Exception e)
                                {
                                    // A feature that fails to convert is logged and left off the
                                    // map, and the index still moves on.
                                    Logger.Error(e.Message + " " + e.StackTrace, e);
                                }
                            }
                            break;
                        case GeoJSONObjectType.LineString:
                            IncreaseLinesCount(newLegendItem, legendItemForDefaultLines);
                            if (feature.Geometry is LineString polyline)
                            {
                                // Same choice for lines: a named collection uses its own row, an
                                // unnamed one uses the free lines row.
                                isCollectionEnabled = newLegendItem != null && newLegendItem.Checked || newLegendItem == null && legendItemForDefaultLines.Checked;
                                try
                                {
                                    _geoObjects.Add(CreateGeoPolyline(featureCollection, feature, polyline, index, isCollectionEnabled, newLegendItem == null));
                                }
                                catch (Exception e)
                                {
                                    Logger.Error(e.Message + " " + e.StackTrace, e);
                                }
                            }
                            break;
                        default:
                            // A geometry type outside the enum's listed values aborts the whole
                            // redraw. Inside RequestGeoJsonObjects that exception is logged by the
                            // outer catch.
                            throw new ArgumentOutOfRangeException();
                    }
                    index++;
                }
                if (newLegendItem != null)
                {
                    _legendItems.Add(newLegendItem);
                }
            }
            // The free rows are always added last, after the named collections in their original
            // order.
            _legendItems.Add(legendItemForDefaultPoints);
            _legendItems.Add(legendItemForDefaultLines);

            DrawGeoJsonObjects?.Invoke(_geoObjects);
            BuildLegendItems?.Invoke(_legendItems);

            // Offers the drawing tools only when the object is editable; read-only states leave
            // the previous tools unchanged.
            BuildDrawingToolsIfNeed();
        }

        #region Legend Items

        private static string GetFreePointsName() => DefaultFreePointsCollectionName;

        /// <summary>
        /// Checked unless the appearance's default point rule sets UncheckedOnLegend. A missing
        /// appearance or rule leaves the row checked.
        /// </summary>
        private bool IsFreePointsChecked()
        {
            return !(_currentAppearance?.PointRules?.FirstOrDefault(x => x.IsDefault)?.UncheckedOnLegend ?? false);
        }

        /// <summary>
        /// Free points take the default rule's ColorForNonAssociated, and DefaultColorHex when
        /// there is no rule.
        /// </summary>
        private string GetFreePointsColor() => _currentAppearance?.PointRules?.FirstOrDefault(x => x.IsDefault)?.ColorForNonAssociated ?? DefaultColorHex;

        /// <summary>
        /// Looks up the default rule's icon name in Constants.Icons; a missing or unknown name
        /// gives the circle icon.
        /// </summary>
        private PointIcon GetFreePointsIcon()
        {
            var icons = Constants.Icons;
            var markerSymbol = _currentAppearance?.PointRules?.FirstOrDefault(x => x.IsDefault)?.PointIcon ?? string.Empty;
            if (!icons.TryGetValue(markerSymbol, out var icon))
            {
                return PointIcon.circle;
            }
            return icon;
        }

        private static string GetFreeLinesName() => DefaultFreeLinesCollectionName;

        /// <summary>
        /// Same rule as for free points, but read from the appearance's LinkRules.
        /// </summary>
        private bool IsFreeLinesChecked()
        {
            return !(_currentAppearance?.LinkRules?.FirstOrDefault(x => x.IsDefault)?.UncheckedOnLegend ?? false);
        }

        private string GetFreeLinesColor() => _currentAppearance?.LinkRules?.FirstOrDefault(x => x.IsDefault)?.ColorForNonAssociated ?? DefaultColorHex;

        private static PointIcon GetFreeLinesIcon()
        {
            return PointIcon.line;
        }

        /// <summary>
        /// Maps the default link rule's LinkType through Constants.LineStyles. A missing or unknown
        /// type gives an empty array.
        /// </summary>
        private int[] GetFreeLinesDashedArray()
        {
            var lineStyles = Constants.LineStyles;
            var type = _currentAppearance?.LinkRules?.FirstOrDefault(x => x.IsDefault)?.LinkType ?? string.Empty;
            if (!lineStyles.TryGetValue(type, out var lineStyle))
            {
                return new int[0];
            }
            return lineStyle;
        }

        /// <summary>
        /// Returns null for a collection without a "name" property, and the caller reads that as
        /// "free". Otherwise each optional property overrides the defaults: Checked true and an
        /// empty dash array.
        /// </summary>
        private static GeoLegendItem NewLegendItem(FeatureCollection featureCollection)
        {
            var item = new GeoLegendItem { Checked = true, DashedArray = new int[0] };
            if (featureCollection.Properties == null ||
                featureCollection.Properties.Count <= 0 ||
                !featureCollection.Properties.TryGetValue(NameKey, out var name))
            {
                // A null or empty Properties dictionary also gives null, so every feature in such
                // a collection is treated as free.
                return null;
            }
            item.Name = name?.ToString();

            if (featureCollection.Properties != null &&
                featureCollection.Properties.Count > 0 &&
                featureCollection.Properties.TryGetValue(FcIdKey, out var fcId))
            {
                // Convert.ToInt32 throws on a value it cannot convert. Nothing here catches that,
                // so the exception ends the redraw.
                item.Id = Convert.ToInt32(fcId);
            }

            if (featureCollection.Properties != null &&
                featureCollection.Properties.Count > 0 &&
                featureCollection.Properties.TryGetValue(CheckedKey, out var isChecked))
            {
                item.Checked = Convert.ToBoolean(isChecked);
            }

            if (featureCollection.Properties != null &&
                featureCollection.Properties.Count > 0 &&
                featureCollection.Properties.TryGetValue(StrokeKey, out var stroke))
            {
                // A stroke of "transparent" is replaced by the fixed colour string shown; any
                // other stroke is copied as it is.
                item.Color = stroke.ToString().Equals("transparent") ? "00ffffff" : stroke.ToString();
            }

            if (featureCollection.Properties != null &&
                featureCollection.Properties.Count > 0 &&
                featureCollection.Properties.TryGetValue(MarkerColorKey, out var markerColor))
            {
                // Read after stroke, so when a collection has both properties, marker-color
                // decides the row's colour.
                item.Color = markerColor.ToString();
            }

            if (featureCollection.Properties != null &&
                featureCollection.Properties.Count > 0 &&
                featureCollection.Properties.TryGetValue(StrokeDashArrayKey, out var strokeDashArray))
            {
                // Parses the dash array from its string form through ToNumericArray.
                item.DashedArray = strokeDashArray.ToString().ToNumericArray();
            }

            if (featureCollection.Properties != null &&
                featureCollection.Properties.Count > 0 &&
                featureCollection.Properties.TryGetValue(TypeKey, out var type))
            {
                // Only a "point" type gets an icon from the collection's marker-symbol; any other
                // type shows the line icon. Without a type property, Icon is left unset.
                item.Icon = type.ToString().Equals("point") ? GetFeatureCollectionIcon(featureCollection.Properties) : PointIcon.line;
            }

            return item;
        }

        /// <summary>
        /// Falls back to PointIcon.point for a missing or unknown marker-symbol. The per-feature
        /// lookup in GetPointsIcon falls back to circle instead.
        /// </summary>
        private static PointIcon GetFeatureCollectionIcon(IDictionary<string, object> properties)
        {
            var icons = Constants.Icons;
            if (properties != null &&
                 properties.Count > 0 &&
                 properties.TryGetValue(MarkerSymbolKey, out var markerSymbol))
            {
                if (!icons.TryGetValue(markerSymbol.ToString(), out var icon))
                {
                    return PointIcon.point;
                }
                return icon;
            }
            return PointIcon.point;
        }
        #endregion

        #region Geo Point

        /// <summary>
        /// Counts the point under its collection's row, or under the free points row when the
        /// collection has none.
        /// </summary>
        private static void IncreasePointCount(GeoLegendItem legendItem, GeoLegendItem legendItemForDefaultPoints)
        {
            if (legendItem == null)
            {
                legendItemForDefaultPoints.Count = legendItemForDefaultPoints.Count + 1;
                return;
            }
            legendItem.Count = legendItem.Count + 1;
        }

        /// <summary>
        /// Builds a map point from a feature. Style values are taken from the feature first, then
        /// from its collection, then from the defaults. Free points ignore fill, marker-color and
        /// marker-symbol and take the appearance's values. Ids that are missing become DefaultId;
        /// for example, properties {id: 12} with no co_id give Id 12 and CoId -1.
        /// </summary>
        private GeoPoint CreateGeoPoint(FeatureCollection featureCollection, Feature feature, Point point, int index, bool isEnabled = true, bool isDefault = true)
        {
            // One variable receives every TryGetValue output. Each initializer reads it right
            // after its own lookup has written it, so no value leaks from one property to the
            // next.
            object value = string.Empty;
            // Flashing taken from the feature wins even when it is false; the collection's value
            // is used only when the feature has none. With the default arguments, a drawn point is
            // enabled and styled as free.
            return new GeoPoint
            {
                CollectionId = featureCollection.Properties?.TryGetValue(FcIdKey, out value) ?? false ? Convert.ToInt32(value) : DefaultId,
                Index = index,
                Id = feature.Properties?.TryGetValue(IdKey, out value) ?? false ? Convert.ToInt32(value) : DefaultId,
                CoId = feature.Properties?.TryGetValue(CoIdKey, out value) ?? false ? Convert.ToInt32(value) : DefaultId,
                DataId = feature.Properties?.TryGetValue(DataIdKey, out value) ?? false ? Convert.ToInt32(value) : DefaultId,
                DataParents = feature.Properties?.TryGetValue(DataParentsKey, out value) ?? false
                    ? value.ToString().ToNumericArray()
                    : new int[0],
                Coordinates = new Coordinates(point.Coordinates.Latitude, point.Coordinates.Longitude),
                Name = feature.Properties?.TryGetValue(NameKey, out value) ?? false ? value?.ToString() : string.Empty,
                Color =
                    isDefault ? GetFreePointsColor() :
                    (feature.Properties?.TryGetValue(FillKey, out value) ?? false)
                        ? value.ToString()
                        : (featureCollection.Properties?.TryGetValue(FillKey, out value) ?? false)
                            ? value.ToString()
                            : DefaultColorHex,
                MarkerColor =
                    isDefault ? GetFreePointsColor() :
                    (feature.Properties?.TryGetValue(MarkerColorKey, out value) ?? false)
                        ? value.ToString()
                        : (featureCollection.Properties?.TryGetValue(MarkerColorKey, out value) ?? false)
                            ? value.ToString()
                            : DefaultColorHex,
                MarkerSymbol =
                    isDefault ? GetFreePointsIcon() :
                    GetPointsIcon((feature.Properties?.TryGetValue(MarkerSymbolKey, out value) ?? false)
                        ? value.ToString()
                        : (featureCollection.Properties?.TryGetValue(MarkerSymbolKey, out value) ?? false)
                            ? value.ToString()
                            : string.Empty),
                Flashing =
                    feature.Properties?.TryGetValue(FlashingKey, out value) ?? false
                        ? Convert.ToBoolean(value)
                        : (featureCollection.Properties?.TryGetValue(FlashingKey, out value) ?? false) && Convert.ToBoolean(value),
                IsEnabled = isEnabled,
                IsDefault = isDefault,
                Permissions =
                    feature.Properties?.TryGetValue(PermissionsKey, out value) ?? false
                        ? GetPermissions(value)
                        : new Dictionary<string, object>()
            };
        }

        /// <summary>
        /// A null or unknown key gives the circle icon.
        /// </summary>
        private static PointIcon GetPointsIcon(string key)
        {
            if (!Constants.Icons.TryGetValue(key ?? string.Empty, out var icon))
            {
                return PointIcon.circle;
            }
            return icon;
        }

        #endregion

        #region Geo Polyline

        /// <summary>
        /// Counts the line under its collection's row, or under the free lines row when the
        /// collection has none.
        /// </summary>
        private static void IncreaseLinesCount(GeoLegendItem legendItem, GeoLegendItem legendItemForDefaultLines)
        {
            if (legendItem == null)
            {
                legendItemForDefaultLines.Count = legendItemForDefaultLines.Count + 1;
                return;
            }
            legendItem.Count = legendItem.Count + 1;
        }

        /// <summary>
        /// Round-trips the property value through JSON so that whatever object it holds becomes a
        /// plain string-to-object dictionary. If that fails, the error is logged and an empty
        /// dictionary is returned, which means no object-level rule.
        /// </summary>
        private Dictionary<string, object> GetPermissions(object value)
        {
            try
            {
                return JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(value));
            }
            catch (Exception e)
            {
                Logger.Error($"GetPermissions from [{Convert.ToString(value)}] throws {e.Message} {e.StackTrace}", e);
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Builds a map polyline in the same way as CreateGeoPoint, with stroke and dash array in
        /// place of the point styles. The coordinates go into a new list, so vertices added later
        /// by the line tool do not touch the feature's LineString. IsLink is true only when the
        /// feature's type property is exactly "link".
        /// </summary>
        private GeoPolyline CreateGeoPolyline(FeatureCollection featureCollection, Feature feature, LineString polyline, int index, bool isEnabled = true, bool isDefault = true)
        {
            object value = string.Empty;
            return new GeoPolyline
            {
                CollectionId = featureCollection.Properties?.TryGetValue(FcIdKey, out value) ?? false ? Convert.ToInt32(value) : DefaultId,
                Index = index,
                Id = feature.Properties?.TryGetValue(IdKey, out value) ?? false ? Convert.ToInt32(value) : DefaultId,
                CoId = feature.Properties?.TryGetValue(CoIdKey, out value) ?? false ? Convert.ToInt32(value) : DefaultId,
                DataId = feature.Properties?.TryGetValue(DataIdKey, out value) ?? false ? Convert.ToInt32(value) : DefaultId,
                DataParent = feature.Properties?.TryGetValue(DataParentKey, out value) ?? false ? Convert.ToInt32(value) : DefaultId,
                DataChildren = feature.Properties?.TryGetValue(DataChildrenKey, out value) ?? false ? value.ToString().ToNumericArray() : new int[0],
                Coordinates = polyline.Coordinates.Select(x => new Coordinates(x.Latitude, x.Longitude)).ToList(),
                Name = feature.Properties?.TryGetValue(NameKey, out value) ?? false ? value?.ToString() : string.Empty,
                Color = isDefault ? GetFreeLinesColor() :
                    (feature.Properties?.TryGetValue(StrokeKey, out value) ?? false)
                        ? value.ToString()
                        : (featureCollection.Properties?.TryGetValue(StrokeKey, out value) ?? false)
                            ? value.ToString()
                            : DefaultColorHex,
                DashArray = isDefault ? GetFreeLinesDashedArray() :
                    (feature.Properties?.TryGetValue(StrokeDashArrayKey, out value) ?? false)
                        ? value.ToString().ToNumericArray()
                        : (featureCollection.Properties?.TryGetValue(StrokeDashArrayKey, out value) ?? false)
                            ? value.ToString().ToNumericArray()
                            : new int[0],
                IsEnabled = isEnabled,
                IsDefault = isDefault,
                IsLink = (feature.Properties?.TryGetValue(TypeKey, out value) ?? false) && value.ToString().Equals(LinkKey),
                Permissions =
                    feature.Properties?.TryGetValue(PermissionsKey, out value) ?? false
                        ? GetPermissions(value)
                        : new Dictionary<string, object>()
            };
        }

        #endregion

        #region Hover Tools

        /// <summary>
        /// Applies the same editability rules as CanEditGeoObject, but is null-safe on `_field` and
        /// ignores the line tool. During a redraw the selection has just been cleared, so only the
        /// custom object's own update rule applies.
        /// </summary>
        private void BuildDrawingToolsIfNeed()
        {
            if (_isReadOnly || _isReadOnlyPrivilege || !HasPermissionForUpdate() || Equals(_field?.GeoJsonType, CustomFieldGeoJsonType.Rectangle))
            {
                return;
            }
            BuildDrawingTools();
        }

        /// <summary>
        /// An update rule on the selected non-free object takes precedence over the rule of the
        /// custom object. When neither exists, updates are allowed.
        /// </summary>
        private bool HasPermissionForUpdate()
        {
            if (_selectedGeoObject?.IsDefault == false && _selectedGeoObject.Permissions.Count > 0 && _selectedGeoObject.Permissions.TryGetValue(PermissionNames.Update.GetDescription(), out var value))
            {
                // The rule text is evaluated by the script environment, which must already have
                // been built by SetupJsEnvironment.
                return _js.CalculateFunction(value.ToString());
            }
            // Takes the first permission whose Action equals the description of
            // PermissionNames.Update.
            var permission = _permissions?.FirstOrDefault(x => x.Action.Equals(PermissionNames.Update.GetDescription()));
            return permission == null || _js.CalculateFunction(permission.Rule);
        }

        /// <summary>
        /// Offers two toggle buttons. Pressing either one while a line is being drawn first saves
        /// that line. It then flips its own tool, turns the other tool off and clears the
        /// selection.
        /// </summary>
        private void BuildDrawingTools()
        {
            IList<HoverToolsItem> hoverTools = new List<HoverToolsItem>
            {
                new HoverToolsItem
                {
                    Type = HoverToolType.Point,
                    Action = () =>
                    {
                        // The save must come before UnselectGeoObjectIfNeed, which nulls
                        // `_selectedGeoObject`, the line that is being saved.
                        if (_drawLineTool)
                        {
                            SendChangesOnPortal(_selectedGeoObject);
                        }
                        _drawPointTool = !_drawPointTool;
                        _drawLineTool = false;
                        // Clearing the selection here means the first tap after the line tool is
                        // turned on starts a new line and does not extend a line that was selected
                        // before.
                        UnselectGeoObjectIfNeed();
                    }
                },
                new HoverToolsItem
                {
                    Type = HoverToolType.Line,
                    Action = () =>
                    {
                        if (_drawLineTool)
                        {
                            SendChangesOnPortal(_selectedGeoObject);
                        }
                        // Pressing Line while drawing ends the line. For example, three taps
                        // followed by Line saves a three-vertex polyline and leaves both tools
                        // off.
                        _drawLineTool = !_drawLineTool;
                        _drawPointTool = false;
                        UnselectGeoObjectIfNeed();
                    }
                }
            };

            BuildHoverTools?.Invoke(hoverTools);
        }
        #endregion

        /// <summary>
        /// Clears the selected and linked flags on every object and pushes only the changed objects
        /// to the view. It does nothing when `_selectedGeoObject` is null, even if some flags are
        /// still set.
        /// </summary>
        private void UnselectGeoObjectIfNeed()
        {
            if (_selectedGeoObject == null)
            {
                return;
            }
            var selectedGeoObjects = _geoObjects.Where(x => x.IsSelected || x.IsLinkedWithSelected);
            var geoObjectChangedList = new List<GeoObject>();
            foreach (var geoObject in selectedGeoObjects)
            {
                geoObject.IsSelected = false;
                geoObject.IsLinkedWithSelected = false;
                geoObjectChangedList.Add(geoObject);
            }
            HideContextView?.Invoke();
            UpdateGeoJsonObjects?.Invoke(geoObjectChangedList);
            // Cleared last, after the view has been updated and the context view hidden.
            _selectedGeoObject = null;
        }

        /// <summary>
        /// Adds a tapped point to the drawing collection. The coordinates are rounded to 8 decimal
        /// places, away from zero.
        /// </summary>
        private void AddNewDrawingPoint(Coordinates coords)
        {
            var featureCollection = GetDrawingFeatureCollection();
            var p = new Point(new Position(Math.Round(coords.Latitude, 8, MidpointRounding.AwayFromZero), Math.Round(coords.Longitude, 8, MidpointRounding.AwayFromZero)));
            // Index is the next free slot in the drawing collection, so SendChangesOnPortal
            // appends the feature at exactly that position. The feature has no properties, so with
            // the default arguments the point is enabled and styled as free.
            var geoPoint = CreateGeoPoint(featureCollection, new Feature(p), p, featureCollection.Features.Count);
            _geoObjects.Add(geoPoint);
            UpdateGeoJsonObjects?.Invoke(new List<GeoObject> { geoPoint });
            // Writes the new point into the collections and saves it at once, unlike lines, which
            // are saved only when the tool is toggled.
            SendChangesOnPortal(geoPoint);
            // Counts the drawn point under the free points row, whatever row its drawing
            // collection has.
            UpdateFreePointsCount();
        }

        /// <summary>
        /// Returns the first collection whose type is "drawing". Otherwise it returns a new
        /// collection that is not added to the business logic here; SendChangesOnPortal registers
        /// one if no collection carries the object's id.
        /// </summary>
        private FeatureCollection GetDrawingFeatureCollection()
        {
            var drawingFeatureCollection = CreateDrawingFeatureCollection();
            foreach (var featureCollection in _businessLogic.FeatureCollections)
            {
                if (!IsDrawingType(featureCollection))
                {
                    continue;
                }
                drawingFeatureCollection = featureCollection;
                break;
            }
            return drawingFeatureCollection;
        }

        /// <summary>
        /// Gives the new collection the next fc_id. For example, with 3 collections already present
        /// it gets 3, and `data_id` is the currently opened object's id.
        /// </summary>
        private FeatureCollection CreateDrawingFeatureCollection()
        {
            return new FeatureCollection(new List<Feature>())
            {
                Properties = new Dictionary<string, object>
                {
                    { TypeKey, FeatureTypeDrawing },
                    { DataIdKey, _dataId },
                    { FcIdKey, _businessLogic.FeatureCollections.Count },
                }
            };
        }

        /// <summary>
        /// A missing or null type property means the collection is not a drawing collection.
        /// </summary>
        private static bool IsDrawingType(FeatureCollection featureCollection)
        {
            object value = null;
            return
                (featureCollection.Properties?.TryGetValue(TypeKey, out value) ?? false) &&
                value != null &&
                value.ToString().ToLower().Equals(FeatureTypeDrawing);
        }

        /// <summary>
        /// Asks the business logic which elements a tap selects and marks them selected. An empty
        /// result leaves the selection empty, since the caller has already cleared it.
        /// </summary>
        private void SelectGeoObject(GeoObject geoObject)
        {
            var list = _businessLogic.Select(GetGeoJsonElement(geoObject));
            if (list.Count == 0)
            {
                return;
            }
            var geoObjectSelectedList = new List<GeoObject>();
            // When exactly one point is selected, each link polyline listed in its DataParents is
            // highlighted, together with that link's other children. For example, a point with
            // DataParents [5], whose link has DataChildren [8, 9], highlights the link and child
            // 9.
            if (list.Count == 1)
            {
                if (list.FirstOrDefault() is GeoJsonPoint geoJsonPoint)
                {
                    var geoObjectParent = GetGeoObject(geoJsonPoint);
                    if (geoObjectParent is GeoPoint geoPoint && geoPoint.DataParents.Length > 0)
                    {
                        foreach (var geoObjectParent1 in _geoObjects.Where(x => geoPoint.DataParents.Contains(x.DataId)))
                        {
                            geoObjectParent1.IsLinkedWithSelected = true;
                            geoObjectSelectedList.Add(geoObjectParent1);
                            foreach (var geoObject1 in _geoObjects.Where(x => ((geoObjectParent1 as GeoPolyline)?.DataChildren ?? new int[0]).Contains(x.DataId)))
                            {
                                // Skips the tapped point itself, identified by CollectionId and
                                // Index, because it is marked as selected below.
                                if (geoObject1.CollectionId == geoPoint.CollectionId && geoObject1.Index == geoPoint.Index)
                                {
                                    continue;
                                }
                                geoObject1.IsLinkedWithSelected = true;
                                geoObjectSelectedList.Add(geoObject1);
                            }
                        }
                    }
                }
            }

            foreach (var geo in list)
            {
                var geoObject1 = GetGeoObject(geo);
                geoObject1.IsSelected = true;
                geoObjectSelectedList.Add(geoObject1);
            }

            // Prefers a selected link polyline, then any selected polyline, then the first
            // selected object, so a link is the one the context view and later moves refer to.
            _selectedGeoObject =
                geoObjectSelectedList.OfType<GeoPolyline>().FirstOrDefault(x => x.IsLink && x.IsSelected) ??
                geoObjectSelectedList.OfType<GeoPolyline>().FirstOrDefault(x => x.IsSelected) as GeoObject ??
                geoObjectSelectedList.FirstOrDefault(x => x.IsSelected);

            UpdateGeoJsonObjects?.Invoke(geoObjectSelectedList);
            OnSelected(_selectedGeoObject);
        }

        /// <summary>
        /// Returns only the identity and geometry the business logic needs. Any other object,
        /// including null, gives null.
        /// </summary>
        private static GeoJsonElement GetGeoJsonElement(GeoObject geoObject)
        {
            if (geoObject is GeoPoint geoPoint)
            {

                return new GeoJsonPoint
                {
                    CollectionId = geoPoint.CollectionId,
                    Index = geoPoint.Index,
                    Coordinates = geoPoint.Coordinates
                };
            }
            if (geoObject is GeoPolyline geoPolyline)
            {
                return new GeoJsonPolyline
                {
                    CollectionId = geoPolyline.CollectionId,
                    Index = geoPolyline.Index,
                    Points = geoPolyline.Coordinates
                };
            }
            return null;
        }

        /// <summary>
        /// Returns the first object with this CollectionId and Index, or null.
        /// </summary>
        private GeoObject GetGeoObject(GeoJsonElement element)
        {
            return _geoObjects.FirstOrDefault(x => x.CollectionId == element.CollectionId && x.Index == element.Index);
        }

        /// <summary>
        /// Builds the context view on a separate task, so it can appear after the call that
        /// selected the object has returned.
        /// </summary>
        private void OnSelected(GeoObject geoObject)
        {
            Task.Factory.StartNew(() =>
            {
                ShowContextView?.Invoke(GeoObjectContextItemFactory.Create(geoObject));
            });
        }

        /// <summary>
        /// Returns the first vertex in order that is strictly closer than the limit, not the
        /// closest one. For example, vertices 3 m and 1 m away with a 5 m limit give index 0.
        /// </summary>
        private int CheckIsChildPointSelected(GeoPolyline poly, Coordinates coords, double maxMeters)
        {
            for (var i = 0; i < poly.Coordinates.Count; i++)
            {
                if (PositioningExtension.DeterminingDistances(poly.Coordinates[i], coords) < maxMeters)
                {
                    return i;
                }
            }
            return DefaultId;
        }

        /// <summary>
        /// An empty or null polyline returns the press position, rounded. Without a vertex index,
        /// it returns the closest point on the line, rounded to 8 decimal places.
        /// </summary>
        private Coordinates GetClosestCoordsToPolyline(GeoPolyline geoPolyline, Coordinates coords, int selectedChildPointIndex)
        {
            if (geoPolyline?.Coordinates == null || geoPolyline.Coordinates.Count == 0)
            {
                return new Coordinates(Math.Round(coords.Latitude, 8, MidpointRounding.AwayFromZero), Math.Round(coords.Longitude, 8, MidpointRounding.AwayFromZero));
            }
            if (selectedChildPointIndex < 0 || geoPolyline.Coordinates.Count < selectedChildPointIndex)
            {
                var closestCoords = ClosestPointToPoint?.Invoke(geoPolyline.Coordinates, coords) ?? coords;
                return new Coordinates(Math.Round(closestCoords.Latitude, 8, MidpointRounding.AwayFromZero), Math.Round(closestCoords.Longitude, 8, MidpointRounding.AwayFromZero));
            }
            // A vertex index anchors the pop-up on that vertex's stored coordinates, which are not
            // rounded again.
            return geoPolyline.Coordinates[selectedChildPointIndex];
        }

        /// <summary>
        /// The business logic builds the actions; this method only maps them onto the view's item
        /// type.
        /// </summary>
        private IList<GeoObjectContextActionItem> GetContextItemActions(Coordinates coords, GeoObject geoObject = null, int selectedChildPointIndex = DefaultId)
        {
            var geoJsonElement = GetGeoJsonElement(geoObject);
            var actions = _businessLogic.BuildActionsForSelected(coords, geoJsonElement, selectedChildPointIndex);
            return actions.Select(x => new GeoObjectContextActionItem { Title = x.Title, Type = x.Type, Action = x.Action }).ToList();
        }

        /// <summary>
        /// Finds the collection whose fc_id equals `collectionId` and saves it remotely on a
        /// background task. When none matches, nothing is saved.
        /// </summary>
        private void SendParentFeatureCollection(int collectionId)
        {
            var collection = _businessLogic.FeatureCollections.FirstOrDefault(x =>
                x.Properties != null &&
                x.Properties.TryGetValue(FcIdKey, out var value) &&
                Convert.ToInt32(value) == collectionId);
            if (collection != null)
            {
                Task.Factory.StartNew(() => _geoJsonController.SaveToRemote(collection));
            }
        }

        /// <summary>
        /// Copies an object's current geometry into its feature collection and then saves that
        /// collection. Objects with a negative Index, such as DefaultId, are ignored.
        /// </summary>
        private void SendChangesOnPortal(GeoObject geoObject)
        {
            if (geoObject == null ||
                geoObject.Index < 0)
            {
                return;
            }
            var featureCollection = _businessLogic.FeatureCollections.FirstOrDefault(
                  x => x.Properties != null &&
                   x.Properties.TryGetValue(FcIdKey, out var value) &&
                   Convert.ToInt32(value) == geoObject.CollectionId);
            if (featureCollection == null)
            {
                // When no collection has the object's id, a new drawing collection is created and
                // added to the business logic.
                featureCollection = CreateDrawingFeatureCollection();
                _businessLogic.FeatureCollections.Add(featureCollection);
            }
            if (geoObject is GeoPolyline polyline)
            {
                // GeoJSON stores positions as longitude then latitude, which is the reverse of the
                // order in Coordinates.
                var lineString = new LineString(polyline.Coordinates.Select(x => new[] { x.Longitude, x.Latitude }));
                if (featureCollection.Features.Count > polyline.Index)
                {
                    // Replaces the feature at Index with one that has the new geometry but keeps
                    // its Properties and Id, so style and association data are not lost.
                    featureCollection.Features[polyline.Index] = new Feature(lineString, featureCollection.Features[polyline.Index].Properties, featureCollection.Features[polyline.Index].Id);
                }
                else
                {
                    // A feature added by drawing gets empty properties and the id "-1".
                    featureCollection.Features.Add(new Feature(lineString, new Dictionary<string, object>(), $"{DefaultId}"));
                }
            }
            else if (geoObject is GeoPoint point)
            {
                var p = new Point(new Position(point.Coordinates.Latitude, point.Coordinates.Longitude));
                if (featureCollection.Features.Count > point.Index)
                {
                    featureCollection.Features[point.Index] = new Feature(p, featureCollection.Features[point.Index].Properties, featureCollection.Features[point.Index].Id);
                }
                else
                {
                    featureCollection.Features.Add(new Feature(p, new Dictionary<string, object>(), $"{DefaultId}"));
                }
            }
            // Saves the collection looked up by the object's CollectionId.
            SendParentFeatureCollection(geoObject.CollectionId);
        }

        /// <summary>
        /// Does nothing when there is no free points row; otherwise it adds one to the row and
        /// rebuilds the whole legend.
        /// </summary>
        private void UpdateFreePointsCount()
        {
            var legendItem = _legendItems.FirstOrDefault(
                x => x.Id == FreePointsId);
            if (legendItem == null)
            {
                return;
            }
            legendItem.Count = legendItem.Count + 1;
            BuildLegendItems?.Invoke(_legendItems);
        }

        /// <summary>
        /// With a polyline selected, the tap adds a vertex to it. Otherwise the tap starts a new
        /// polyline in the drawing collection. Either way the line becomes the selection, and it is
        /// saved only when a tool button is pressed again.
        /// </summary>
        private void AddNewDrawingLinePoint(GeoObject geoObject, Coordinates coords)
        {
            var featureCollection = GetDrawingFeatureCollection();
            if (geoObject is GeoPolyline geoPolyline)
            {
                // Adds the vertex, rounded to 8 decimal places, to the polyline's own coordinate
                // list.
                geoPolyline.Coordinates.Add(new Coordinates(Math.Round(coords.Latitude, 8, MidpointRounding.AwayFromZero), Math.Round(coords.Longitude, 8, MidpointRounding.AwayFromZero)));
            }
            else
            {
                // Starts the line with a single vertex, given as longitude then latitude.
                var l = new LineString(new List<IEnumerable<double>>
                {
                    new List<double> { Math.Round(coords.Longitude, 8, MidpointRounding.AwayFromZero), Math.Round(coords.Latitude, 8, MidpointRounding.AwayFromZero) }
                });
                // Index is the next free slot in the drawing collection, so the later save appends
                // the feature at that position.
                geoPolyline = CreateGeoPolyline(featureCollection, new Feature(l), l, featureCollection.Features.Count);
                _geoObjects.Add(geoPolyline);
                UpdateFreeLinesCount();
            }

            // Setting the selection here is what sends the next tap back to the branch above.
            geoPolyline.IsSelected = true;
            _selectedGeoObject = geoPolyline;

            UpdateGeoJsonObjects?.Invoke(new List<GeoObject> { geoPolyline });
            OnSelected(geoPolyline);
        }

        /// <summary>
        /// Adds one to the free lines row and rebuilds the legend; nothing happens when the row is
        /// missing.
        /// </summary>
        private void UpdateFreeLinesCount()
        {
            var legendItem = _legendItems.FirstOrDefault(
                x => x.Id == FreeLinesId);
            if (legendItem == null)
            {
                return;
            }
            legendItem.Count = legendItem.Count + 1;
            BuildLegendItems?.Invoke(_legendItems);
        }
        #endregion
    }
}
