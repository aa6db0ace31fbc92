/*
 * Splits one GeoJSON line into two at a chosen coordinate, starting from either a selected line or
 * a selected point that belongs to exactly one line. Break stores the call's inputs in fields that
 * the private helpers read. The code then branches on the selected geometry and sends create,
 * update and parent-link requests through the GeoJSON controller, and it reports the outcome
 * through three events. A request can stop with OperationIsNotComplete after raising
 * OnNeedAssociation, and then neither error nor success is raised. Once any remote change has
 * succeeded, the GeoJSON is synced and OnSuccess fires even if a later step failed.
 */
using System;
using System.Collections.Generic;
using GeoJson.Net.Feature;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Operations;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using System.Linq;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;

namespace Zenralix.Implementations.Components.BusinessLogics.GeoJsonBusinessLogics.Standard.Operations
{
    /// <summary>
    /// The fields below hold the state of one call, and each call to Break overwrites the inputs of
    /// the previous one.
    /// </summary>
    public class LineBreakOperationStandard : ILineBreakOperation
    {
        /// <summary>
        /// Returned as the error when the selected point has more than one parent link, because the
        /// line to split is then not unique.
        /// </summary>
        private const string SeveralLinksToBreakError =
            "Several links found on the break point path. Please, first select segment you want to break";

        private readonly IGeoJsonController _geoJsonController;
        private readonly IGeoElementFactory _geoElementFactory;

        private IList<FeatureCollection> _featureCollections;
        private Feature _feature;
        private Coordinates _breakCoordinates;
        private int _geoJsonId;
        /// <summary>
        /// Cleared at the start of each request and set once a remote create, update or break has
        /// succeeded. SendGeoJsonLineBreak returns it on failure, so changes already made are still
        /// synced.
        /// </summary>
        private bool _needSync;

        public LineBreakOperationStandard(IGeoJsonController geoJsonController,
            IGeoElementFactory geoElementFactory)
        {
            _geoJsonController = geoJsonController;
            _geoElementFactory = geoElementFactory;
        }

        public event EventHandler<string>? OnError;
        public event EventHandler<IList<FeatureCollection>>? OnSuccess;
        public event EventHandler<Coordinates>? OnNeedAssociation;

        /// <summary>
        /// The inputs must be stored before BreakLine runs, because every helper reads them from
        /// these fields and not from parameters. featureCollections is the local view used to look
        /// up linked features by data id.
        /// </summary>
        public void Break(int geoJsonId, IList<FeatureCollection> featureCollections, Feature feature,
            Coordinates breakCoordinates)
        {
            _geoJsonId = geoJsonId;
            _featureCollections = featureCollections;
            _feature = feature;
            _breakCoordinates = breakCoordinates;

            BreakLine();
        }

        /// <summary>
        /// SyncGeoJson runs before GetGeoJson, so OnSuccess carries the collections as they are
        /// after the remote changes.
        /// </summary>
        private void BreakLine()
        {
            if (!SendGeoJsonLineBreak()) return;

            _geoJsonController.SyncGeoJson(_geoJsonId);
            RaiseSuccessEvent(_geoJsonController.GetGeoJson(_geoJsonId));
        }

        private bool SendGeoJsonLineBreak()
        {
            // The reset is needed because the flag would otherwise carry over from an earlier call
            // on the same instance.
            _needSync = false;

            var result = RequestGeoJsonLineBreak();

            // An incomplete operation has already raised OnNeedAssociation, so nothing more is
            // reported and no sync happens.
            if (result.Status == Statuses.ResourceAccess.OperationIsNotComplete)
                return false;


            if (result.Status != Statuses.ResourceAccess.Success)
            {
                RaiseErrorEvent(result.ErrorMessage!);
                return _needSync;
            }

            return true;
        }

        /// <summary>
        /// Only LineString and Point selections can be broken. Any other geometry gives an Error
        /// result, which raises OnError.
        /// </summary>
        private ResourceOperationResult RequestGeoJsonLineBreak()
        {
            switch (_feature.Geometry)
            {
                case GeoJson.Net.Geometry.LineString:
                    return RequestBreakWhenLineSelected();
                
                case GeoJson.Net.Geometry.Point:
                    return RequestBreakWhenPointSelected();

                default:
                    return new ResourceOperationResult(_geoJsonId, Statuses.ResourceAccess.Error, "Unknown error");
            }
        }

        /// <summary>
        /// Handles three kinds of line: an associated line, which the controller breaks; a linked
        /// line, which is split here and sent as separate requests; and a plain drawn figure, which
        /// is passed to the controller's LineBreak.
        /// </summary>
        private ResourceOperationResult RequestBreakWhenLineSelected()
        {
            if (FeatureHelper.IsAssociated(_feature))
            {
                // An associated line can only be broken at one of its existing vertices. Any other
                // coordinate asks the caller for an association first.
                if (!IsBreakInCurvePoint())
                {
                    RaiseNeedAssociationEvent();
                    return new ResourceOperationResult(-1, Statuses.ResourceAccess.OperationIsNotComplete, "");
                }

                var linkDataId = FeatureHelper.GetDataChildren(_feature);
                if (linkDataId.Length == 0)
                {
                    RaiseNeedAssociationEvent();
                    return new ResourceOperationResult(-1, Statuses.ResourceAccess.OperationIsNotComplete, "");
                }

                // Looks for the child point that lies exactly on the break coordinate. Only that
                // child, and only if it is associated, goes to the controller's Break.
                foreach (var dataId in linkDataId)
                {
                    var linkFeature = FeatureCollectionsHelper.FindElementFeature(_featureCollections, dataId);
                    if (FeatureHelper.IsPointsEquals(FeatureHelper.GetPointCoordinates(linkFeature), _breakCoordinates))
                    {
                        if (!FeatureHelper.IsAssociated(linkFeature))
                        {
                            RaiseNeedAssociationEvent();
                            return new ResourceOperationResult(-1, Statuses.ResourceAccess.OperationIsNotComplete, "");
                        }

                        // The out value here is the selected line's own data id. Break gets the
                        // child point id first and the line id second, the reverse of the order
                        // used in the point-selected path.
                        if (!FeatureHelper.TryGetCurrentDataId(_feature, out var breakPointDataId)) return new ResourceOperationResult(-1, Statuses.ResourceAccess.Error, "Break point has no dataId");
                        return _geoJsonController.Break(_geoJsonId, dataId, breakPointDataId);
                    }
                }

                // No child point sits on the break coordinate.
                RaiseNeedAssociationEvent();
                return new ResourceOperationResult(-1, Statuses.ResourceAccess.OperationIsNotComplete, "");
            }

            if (FeatureHelper.IsLinked(_feature))
            {
                // Vertices are flattened to arrays in GeoJSON longitude, latitude order, which is
                // how they are compared and rebuilt below.
                var lineCoordinatesArr = FeatureHelper.GetLineCoordinates(_feature)
                    .Select(x => new [] { x.Longitude, x.Latitude })
                    .ToArray();
                // Find yields the segment that holds the break coordinate, or null when the
                // coordinate lies on no segment.
                var breakLineSegment = LineSegmentFinder.Find(lineCoordinatesArr, _breakCoordinates);
                if (breakLineSegment == null)
                {
                    const string error = "Coordinates doesn't belongs to line";
                    return new ResourceOperationResult(_geoJsonId, Statuses.ResourceAccess.Error, error);
                }

                // Keeps the vertices before the segment's End and then appends the break
                // coordinate. For line A, B, C, D broken at P on segment B to C, the list becomes
                // A, B, P.
                var originalCoordinateList = lineCoordinatesArr
                    .TakeWhile(x => Math.Abs(x[0] - breakLineSegment.Value.End.Longitude) > double.Epsilon ||
                                    Math.Abs(x[1] - breakLineSegment.Value.End.Latitude) > double.Epsilon)
                    .ToList();
                originalCoordinateList.Add(new[] { _breakCoordinates.Longitude, _breakCoordinates.Latitude });

                // The first half keeps the selected feature's properties and is sent through
                // Update.
                var oldLineString = new Feature(new GeoJson.Net.Geometry.LineString(originalCoordinateList),
                    _feature.Properties);

                var oldGeoElement = _geoElementFactory.Create(_geoJsonId, -1, oldLineString, _featureCollections);
                var result = _geoJsonController.Update((IAssociatedElement)oldGeoElement);
                if (result.Status != Statuses.ResourceAccess.Success) return result;

                // A remote change now exists, so a later failure still leads to a sync.
                _needSync = true;
                var newGeoJsonList = new List<double[]>();
                // When the segment's Start equals its End, the break coordinate is not prepended,
                // and the second half begins at End.
                if (!breakLineSegment.Value.Start.Equals(breakLineSegment.Value.End))
                    newGeoJsonList.Add(new[] { _breakCoordinates.Longitude, _breakCoordinates.Latitude });

                // Skipping Count minus 1 entries drops the vertices before End. With A, B, P the
                // skip is 2, which leaves C, D and gives P, C, D.
                newGeoJsonList.AddRange(lineCoordinatesArr.Skip(originalCoordinateList.Count - 1));

                var newLineString = new Feature(new GeoJson.Net.Geometry.LineString(newGeoJsonList));

                var newGeoElement = _geoElementFactory.Create(_geoJsonId, -1, newLineString, _featureCollections);
                result = _geoJsonController.CreateNotDrawingElement(_geoJsonId, newGeoElement);
                
                if (result.Status != Statuses.ResourceAccess.Success) return result;

                if (!FeatureHelper.TryGetCurrentDataId(_feature, out var selectedObjectDataId))
                    return new ResourceOperationResult(-1, Statuses.ResourceAccess.Error,
                        "Error with dataId for selected object");

                // The id of the newly created second line, which is added as a parent to children
                // that fall on it.
                var breakPointDataId = (int)result.Id;
                var linkIds = FeatureHelper.GetDataChildren(_feature);
                
                var needCreateBreakPoint = true;
                // Each child point that lies exactly on a vertex of the second half gets the new
                // line as a parent. Children without point coordinates are skipped.
                foreach (var childId in linkIds)
                {
                    if (!FeatureHelper.TryGetPointCoordinates(
                            FeatureCollectionsHelper.FindElementFeature(_featureCollections, childId),
                            out var childCoords)) continue;
                    if (!newGeoJsonList.Any(x => Math.Abs(x[0] - childCoords.Longitude) < double.Epsilon &&
                                                 Math.Abs(x[1] - childCoords.Latitude) < double.Epsilon)) continue;
                    result = _geoJsonController.RequestAddParents(_geoJsonId,
                        childId, new[] { breakPointDataId });
                    if (result.Status != Statuses.ResourceAccess.Success) return result;
                    // A child at the break coordinate stays on both lines and serves as the break
                    // point, so no new point is created.
                    if (FeatureHelper.IsPointsEquals(childCoords, _breakCoordinates))
                    {
                        needCreateBreakPoint = false;
                        continue;
                    }

                    // Any other child on the second half is detached from the selected line, so it
                    // belongs only to the new one.
                    result = _geoJsonController.RequestRemoveFromParents(_geoJsonId,
                        childId, new[] { selectedObjectDataId });
                    if (result.Status != Statuses.ResourceAccess.Success) return result;
                }

                // Position takes latitude first, the reverse of the arrays above. The new point
                // gets both the selected line and the new line as parents.
                if (needCreateBreakPoint)
                {
                    var breakPoint = new Feature(
                        new GeoJson.Net.Geometry.Point(
                            new GeoJson.Net.Geometry.Position(_breakCoordinates.Latitude,
                                _breakCoordinates.Longitude)));
                    var breakPointGeoElement = _geoElementFactory.Create(_geoJsonId, -1, breakPoint, _featureCollections);
                    result = _geoJsonController.CreateNotDrawingElement(_geoJsonId, breakPointGeoElement);
                    if (result.Status != Statuses.ResourceAccess.Success) return result;
                    result = _geoJsonController.RequestAddParents(_geoJsonId, (int)result.Id,
                        new[] { selectedObjectDataId, breakPointDataId });
                }

                // Holds the result of the last request, which is the parent-add on the new point
                // or the last step of the loop.
                return result;
            }

            // A plain drawn figure: the controller performs the whole break.
            var selectedFigureGeoElement =
                _geoElementFactory.Create(_geoJsonId, -1, _feature, _featureCollections);
            var operationResult =
                _geoJsonController.LineBreak(_geoJsonId, selectedFigureGeoElement, _geoJsonId, _breakCoordinates);

            if (operationResult.Status != Statuses.ResourceAccess.Success) return operationResult;

            _needSync = true;
            // If the figure is not found among the free elements, the break counts as done and the
            // drawing collection is not saved.
            if (!FeatureCollectionsHelper.TryRemoveFreeElementFeature(_featureCollections, selectedFigureGeoElement))
                return new ResourceOperationResult(-1, Statuses.ResourceAccess.Success, "");
            return _geoJsonController.SaveDrawingCollectionToRemote(_featureCollections);
        }

        /// <summary>
        /// True only when the break coordinate equals one of the line's vertices.
        /// </summary>
        private bool IsBreakInCurvePoint() =>
            FeatureHelper.GetLineCoordinates(_feature).Any(x => FeatureHelper.IsPointsEquals(x, _breakCoordinates));

        /// <summary>
        /// The selected point must have exactly one parent link, and that link is the line being
        /// split.
        /// </summary>
        private ResourceOperationResult RequestBreakWhenPointSelected()
        {
            var parentsDataId = FeatureHelper.GetParentsDataId(_feature);
            if (parentsDataId.Length > 1)
                return new ResourceOperationResult(-1, Statuses.ResourceAccess.Error, SeveralLinksToBreakError);

            if (parentsDataId.Length == 0)
                return new ResourceOperationResult(-1, Statuses.ResourceAccess.Error, "No parents error");

            var linkDataId = parentsDataId.FirstOrDefault();
            var parentLinkFeature = FeatureCollectionsHelper.FindElementFeature(_featureCollections, linkDataId);

            // A point with no data id on an unassociated link is first created remotely and
            // attached to the link. The result of the attach request is not checked.
            if (!FeatureHelper.TryGetCurrentDataId(_feature, out var breakPointDataId) &&
                !FeatureHelper.IsAssociated(parentLinkFeature))
            {
                var breakPointGeoElement =
                    _geoElementFactory.Create(_geoJsonId, -1, _feature, _featureCollections);
                var createElementResult = _geoJsonController.CreateNotDrawingElement(_geoJsonId, breakPointGeoElement);
                if (createElementResult.Status != Statuses.ResourceAccess.Success) return createElementResult;

                _needSync = true;
                breakPointDataId = (int)createElementResult.Id;
                _geoJsonController.RequestAddParents(_geoJsonId, breakPointDataId, new[] { linkDataId });
            }

            // An associated link is broken by the controller, with the point id first and the link
            // id second, but only if the point is associated too.
            if (FeatureHelper.IsAssociated(parentLinkFeature))
            {
                if (FeatureHelper.IsAssociated(_feature))
                    return _geoJsonController.Break(_geoJsonId, breakPointDataId, linkDataId);

                RaiseNeedAssociationEvent();
                return new ResourceOperationResult(-1, Statuses.ResourceAccess.OperationIsNotComplete, "");
            }

            if (!FeatureHelper.TryGetPointCoordinates(_feature, out var breakPoint))
                return new ResourceOperationResult(-1, Statuses.ResourceAccess.Error,
                    "Break point has no coordinates");
            if (!FeatureHelper.TryGetLineCoordinates(parentLinkFeature, out var lineCoordinates))
                return new ResourceOperationResult(-1, Statuses.ResourceAccess.Error,
                    "Line for breaking has no coordinates");

            // Keeps the vertices before the break point and then appends it. For A, B, C, D broken
            // at C, the first half is A, B, C.
            var oldPoints = lineCoordinates
                .TakeWhile(x => !FeatureHelper.IsPointsEquals(x, breakPoint)).ToList();
            oldPoints.Add(breakPoint);
            var oldLinkFeature = new Feature(new GeoJson.Net.Geometry.LineString(oldPoints),
                parentLinkFeature.Properties);
            var oldGeoElement = _geoElementFactory.Create(_geoJsonId, -1, oldLinkFeature, _featureCollections);
            var operationResult = _geoJsonController.Update((IAssociatedElement)oldGeoElement);
            if (operationResult.Status != Statuses.ResourceAccess.Success) return operationResult;

            // The second half starts at the break point. Broken at C it becomes C, D. If the point
            // is not a vertex, the first half is A, B, C, D plus the point, and the second half
            // holds only the point.
            var newPoints =
                new List<GeoJson.Net.Geometry.IPosition> { new GeoJson.Net.Geometry.Position(breakPoint.Latitude, breakPoint.Longitude) };
            // Count skips past the break vertex, already added as the Position above, when it was
            // found in the line.
            newPoints.AddRange(lineCoordinates.Skip(oldPoints.Count));
            var newLinkFeature = new Feature(new GeoJson.Net.Geometry.LineString(newPoints));
            var newGeoElement = _geoElementFactory.Create(_geoJsonId, -1, newLinkFeature, _featureCollections);

            operationResult = _geoJsonController.CreateNotDrawingElement(_geoJsonId, newGeoElement);
            if (operationResult.Status != Statuses.ResourceAccess.Success) return operationResult;
            var newLinkDataId = (int)operationResult.Id;
            // The break point is linked to the new line and keeps its existing link, so it joins
            // both halves.
            operationResult = _geoJsonController.RequestAddParents(_geoJsonId, breakPointDataId,
                new[] { newLinkDataId });
            if (operationResult.Status != Statuses.ResourceAccess.Success) return operationResult;

            // Each old child lying on the second half gets the new link as a parent. All such
            // children except the one at the break coordinate are removed from the old link.
            var oldLinkChildren = FeatureHelper.GetDataChildren(parentLinkFeature);
            foreach (var childId in oldLinkChildren)
            {
                if (!FeatureHelper.TryGetPointCoordinates(
                        FeatureCollectionsHelper.FindElementFeature(_featureCollections, childId),
                        out var childCoords)) continue;
                if (!newPoints.Any(x => FeatureHelper.IsPointsEquals(x, childCoords))) continue;
                
                operationResult = _geoJsonController.RequestAddParents(_geoJsonId,
                    childId, new[] { newLinkDataId });
                if (operationResult.Status != Statuses.ResourceAccess.Success) return operationResult;
                if (FeatureHelper.IsPointsEquals(childCoords, _breakCoordinates)) continue;
                
                operationResult = _geoJsonController.RequestRemoveFromParents(_geoJsonId,
                    childId, new[] { linkDataId });
                if (operationResult.Status != Statuses.ResourceAccess.Success) return operationResult;
            }
            
            // Holds the last request's result, or the break point's parent-add result when no
            // child needed moving.
            return operationResult;
        }

        /// <summary>
        /// Sends the error message to subscribers. SendGeoJsonLineBreak calls it for any status
        /// other than Success or OperationIsNotComplete.
        /// </summary>
        private void RaiseErrorEvent(string errorMsg)
        {
            OnError?.Invoke(this, errorMsg);
        }

        /// <summary>
        /// Carries the collections read back after the sync.
        /// </summary>
        private void RaiseSuccessEvent(IList<FeatureCollection> featureCollections)
        {
            OnSuccess?.Invoke(this, featureCollections);
        }

        /// <summary>
        /// Passes the break coordinate so the caller can associate a point there and try again.
        /// </summary>
        private void RaiseNeedAssociationEvent()
        {
            OnNeedAssociation?.Invoke(this, _breakCoordinates);
        }
    }
}
