/*
 * Merges two GeoJSON lines, or the segments that meet at a selected point, after the user confirms
 * through an event. Merge resolves the features and stores them in instance fields, then raises
 * OnRequestConfirmation with a question and a callback. Only when a subscriber invokes that
 * callback with true does the operation send edits through the controller, resync the GeoJSON and
 * raise OnSuccess. A false answer raises OnCancelled, and a failed edit raises OnError. Every call
 * overwrites the shared fields, so a second Merge issued before the first callback runs changes
 * what that callback merges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Operations;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Implementations.Components.BusinessLogics.GeoJsonBusinessLogics.Standard.Operations
{
    public class MergeOperationStandard : IMergeOperation
    {
        private const string SeveralLinksToMergeError = "Several links found on the merge point path. Please first select at least one of the segments you want to merge";
        private const string MergeLinesActionConfirmQuestion = "Are you sure you want to merge these lines?";
        private const string MergeSegmentsActionConfirmQuestion = "You are going to merge the segments. Are you sure you want do replace current two segments with one new segment?";
        
        private readonly IGeoJsonController _geoJsonController;
        private readonly IGeoElementFactory _geoElementFactory;
        
        /// <summary>
        /// The fields below hold one pending merge between Merge and the confirmation callback that
        /// later reads them.
        /// </summary>
        private int _geoJsonId;
        private IList<FeatureCollection> _featureCollections;
        private Feature _selectedFeature;
        private Feature _mergeCandidate;
        private MergeWay _mergeWay;
        /// <summary>
        /// Set once an earlier step in a multi-step merge has already changed remote data, so that
        /// a later failure still leads to a resync.
        /// </summary>
        private bool _needUpdate;
        
        public MergeOperationStandard(IGeoJsonController geoJsonController, IGeoElementFactory geoElementFactory)
        {
            _geoJsonController = geoJsonController;
            _geoElementFactory = geoElementFactory;
        }

        /// <summary>
        /// The payload carries the question text and the callback that receives the user's answer.
        /// </summary>
        public event EventHandler<Tuple<string, Action<bool>>> OnRequestConfirmation; 
        public event EventHandler<string> OnError;
        public event EventHandler OnCancelled;
        public event EventHandler<IList<FeatureCollection>> OnSuccess;

        /// <summary>
        /// A null mergeCandidate selects the merge-at-point path, and a non-null one selects the
        /// merge-after-moving path. No edit happens here; the work is deferred to the confirmation
        /// callback.
        /// </summary>
        public void Merge(int geoJsonId, IList<FeatureCollection> featureCollections, Feature selectedFeature, GeoJsonElement mergeCandidate, MergeWay mergeWay)
        {
            _geoJsonId = geoJsonId;
            _featureCollections = featureCollections;
            _mergeWay = mergeWay;

            _selectedFeature = GetSelectedFeature(selectedFeature);

            _mergeCandidate = mergeCandidate == null
                ? null
                : FeatureCollectionsHelper.FindElementFeature(_featureCollections, mergeCandidate);

            RaiseRequestConfirmationEvent();
        }

        /// <summary>
        /// A line, or any linked feature, is returned unchanged. A point is replaced by the parent
        /// line whose start or end, depending on the merge way, lies on that point. The result is
        /// null when the point has no parents, no readable coordinates or no matching parent.
        /// </summary>
        private Feature GetSelectedFeature(Feature feature)
        {
            if (feature.Geometry is LineString)
            {
                return feature;
            }
            
            if (FeatureHelper.IsLinked(feature))
            {
                return feature;
            }
            
            var parentsDataIds = FeatureHelper.GetParentsDataId(feature);
            if (parentsDataIds.Length == 0)
            {
                return null;
            }
            
            if (!FeatureHelper.TryGetPointCoordinates(feature, out var pointCoords))
            {
                return null;
            }
            
            var parentLineFeature = parentsDataIds
                .Select(
                    dataId =>
                        FeatureCollectionsHelper.FindElementFeature(_featureCollections, dataId)
                ).FirstOrDefault(
                    lineFeature =>
                        IsMergePointForFeature(lineFeature, pointCoords)
                );
            return parentLineFeature;
        }

        /// <summary>
        /// Left-junction ways test the point against the line's first coordinate, and
        /// right-junction ways test it against the last. Undefined never matches.
        /// </summary>
        private bool IsMergePointForFeature(Feature lineFeature, IPosition pointCoords)
        {
            if (!FeatureHelper.TryGetLineCoordinates(lineFeature, out var lineFeatureCoords))
            {
                return false;
            }
            
            var startPoint = lineFeatureCoords.FirstOrDefault();
            if ((_mergeWay.Equals(MergeWay.LeftJunctionLeftElement) || _mergeWay.Equals(MergeWay.LeftJunctionRightElement)) && FeatureHelper.IsPointsEquals(pointCoords, startPoint))
            {
                return true;
            }
            
            var endPoint = lineFeatureCoords.LastOrDefault();
            return (_mergeWay.Equals(MergeWay.RightJunctionLeftElement) || _mergeWay.Equals(MergeWay.RightJunctionRightElement)) && FeatureHelper.IsPointsEquals(pointCoords, endPoint);
        }

        private void RaiseRequestConfirmationEvent()
        {
            OnRequestConfirmation?.Invoke(this, new Tuple<string, Action<bool>>(GetConfirmQuestion(), OnConfirmMergeResult));
        }

        /// <summary>
        /// An associated line, or a point with any associated parent, is described as a segment
        /// merge. Everything else is described as a line merge.
        /// </summary>
        private string GetConfirmQuestion()
        {
            if (_selectedFeature?.Geometry is LineString)
            {
                return FeatureHelper.IsAssociated(_selectedFeature) ? MergeSegmentsActionConfirmQuestion : MergeLinesActionConfirmQuestion;
            }

            var parentsDataIds = FeatureHelper.GetParentsDataId(_selectedFeature);

            var parentFeatures = parentsDataIds.Select(
                dataId =>
                    FeatureCollectionsHelper.FindElementFeature(_featureCollections, dataId));

            return parentFeatures.Any(FeatureHelper.IsAssociated) ? MergeSegmentsActionConfirmQuestion : MergeLinesActionConfirmQuestion;
        }

        private void OnConfirmMergeResult(bool isConfirm)
        {
            if (isConfirm)
            {
                Merge();
            }
            else
            {
                RaiseCancelledEvent();
            }
        }

        /// <summary>
        /// Sync and success also run when SendGeoJsonMerge reports an error after partial changes.
        /// In that case the error event is raised first, so subscribers receive both events.
        /// </summary>
        private void Merge()
        {
            if (!SendGeoJsonMerge())
            {
                return;
            }
            
            _geoJsonController.SyncGeoJson(_geoJsonId);
            var geoJsons = _geoJsonController.GetGeoJson(_geoJsonId);
            RaiseSuccessEvent(geoJsons);
        }

        /// <summary>
        /// On failure this returns _needUpdate rather than false, so a merge that already changed
        /// remote data still triggers the resync in Merge.
        /// </summary>
        private bool SendGeoJsonMerge()
        {
            var editResult = RequestGeoJsonMerge();
            if (editResult.Status != Statuses.ResourceAccess.Ok)
            {
                RaiseErrorEvent(editResult.ErrorMessage);
                return _needUpdate;
            }

            return true;
        }

        /// <summary>
        /// The flag is reset here so that a value left over from an earlier merge cannot force a
        /// resync.
        /// </summary>
        private ResourceOperationResult RequestGeoJsonMerge()
        {
            _needUpdate = false;
            return _mergeCandidate == null ? RequestMergeInPoint() : RequestMergeAfterMoving();
        }

        /// <summary>
        /// A point can join at most two parent lines here. The counts 0 and more than 2 are
        /// rejected before any change is made.
        /// </summary>
        private ResourceOperationResult RequestMergeInPoint()
        {
            var parentsDataId = FeatureHelper.GetParentsDataId(_selectedFeature);
            if (parentsDataId.Length > 2)
            {
                return new ResourceOperationResult(-1, Statuses.ResourceAccess.Error, SeveralLinksToMergeError);
            }

            if (parentsDataId.Length == 0)
            {
                return new ResourceOperationResult(-1, Statuses.ResourceAccess.Error, "No parents error");
            }
            
            // An associated point is merged by the controller using its own data id and its
            // parents' ids.
            if (FeatureHelper.IsAssociated(_selectedFeature))
            {
                if (!FeatureHelper.TryGetCurrentDataId(_selectedFeature, out var dataId))
                {
                    return new ResourceOperationResult(-1, Statuses.ResourceAccess.Error, "No dataId error");
                }

                return _geoJsonController.Merge(_geoJsonId, dataId, parentsDataId);
            }

            // Otherwise, the joined geometry carries the first parent's properties. The other
            // parents are removed first, and then the merged element is sent as an update.
            var mergedFeature = GetMergedFeature(parentsDataId);
            var geoElement = _geoElementFactory.Create(_geoJsonId, -1, mergedFeature, _featureCollections);

            foreach (var dataId in parentsDataId.Skip(1))
            {
                _geoJsonController.Remove(dataId, _geoJsonId.ToList());
            }

            return _geoJsonController.Update((IAssociatedElement)geoElement);
        }

        /// <summary>
        /// The parent features' coordinates are joined by LineSegmentsAppender. The merged feature
        /// takes the first parent's properties, or null properties if no parent was found.
        /// </summary>
        private Feature GetMergedFeature(int[] parentsDataId)
        {
            var parentFeatures = FeatureCollectionsHelper.FindElementFeatures(_featureCollections, parentsDataId);

            var appender = new LineSegmentsAppender();
            var coordinates = appender.Append(parentFeatures);
            
            var mergedFeature = new Feature(
                GeoElementHelper.CreateLineStringGeometry(coordinates),
                parentFeatures.FirstOrDefault()?.Properties);
            return mergedFeature;
        }

        /// <summary>
        /// Both the selected feature and the candidate must be line strings, and the merge way must
        /// be defined. Any other combination returns the wrong-merge-way error.
        /// </summary>
        private ResourceOperationResult RequestMergeAfterMoving()
        {
            if (!_mergeWay.Equals(MergeWay.Undefined) && _selectedFeature.Geometry is LineString selectedLine && _mergeCandidate.Geometry is LineString mergedLine)
            {
                // When neither line is linked, both lines exist only in the local drawing
                // collection. The merged line is added there, the two originals are removed, and
                // the collection is saved in one call.
                if (!FeatureHelper.IsLinked(_selectedFeature) && !FeatureHelper.IsLinked(_mergeCandidate))
                {
                    var drawingCollection = FeatureCollectionsHelper.GetDrawingCollection(_featureCollections);
                    drawingCollection?.Features.Add(GetFeatureAfterMerge(selectedLine, mergedLine, _selectedFeature.Properties));

                    FeatureCollectionsHelper.TryRemoveFreeElementFeature(_featureCollections,
                        _geoElementFactory.Create(_geoJsonId, -1, _selectedFeature, _featureCollections));
                    FeatureCollectionsHelper.TryRemoveFreeElementFeature(_featureCollections,
                        _geoElementFactory.Create(_geoJsonId, -1, _mergeCandidate, _featureCollections));
                    return _geoJsonController.SaveDrawingCollectionToRemote(_featureCollections);
                }
                
                // Selected line linked: its child points are moved first, then the merged geometry
                // is stored under the selected line's properties. The candidate's children are
                // then re-parented onto the selected line, and finally the candidate is removed.
                if (FeatureHelper.IsLinked(_selectedFeature))
                {
                    var updateEndPointsResult = UpdateEndPointsOfSelectedLine();
                    if (updateEndPointsResult.Status != Statuses.ResourceAccess.Ok)
                    {
                        return updateEndPointsResult;
                    }

                    // The flag is set before the update because the endpoint step may already have
                    // changed remote data.
                    _needUpdate = true;
                    var geoElement =
                        _geoElementFactory.Create(_geoJsonId, -1,
                            GetFeatureAfterMerge(selectedLine, mergedLine, _selectedFeature.Properties), _featureCollections);
                    updateEndPointsResult = _geoJsonController.Update((IAssociatedElement)geoElement);
                    if (updateEndPointsResult.Status != Statuses.ResourceAccess.Ok)
                    {
                        return updateEndPointsResult;
                    }
                    
                    // Without a data id on the selected feature, re-parenting is skipped, but the
                    // candidate is still removed.
                    if (FeatureHelper.TryGetCurrentDataId(_selectedFeature, out var dataId))
                    {
                        foreach (var childDataId in FeatureHelper.GetDataChildren(_mergeCandidate))
                        {
                            updateEndPointsResult = _geoJsonController.RequestAddParents(_geoJsonId, childDataId, new []{dataId});
                            if (updateEndPointsResult.Status != Statuses.ResourceAccess.Ok)
                            {
                                return updateEndPointsResult;
                            }
                        }
                    }
                    
                    return RemoveFeature(_mergeCandidate);
                }
                else
                {
                    // Only the candidate is linked: the merged geometry keeps the candidate's
                    // properties, and the selected line is the one removed.
                    var geoElement =
                        _geoElementFactory.Create(_geoJsonId, -1,
                            GetFeatureAfterMerge(selectedLine, mergedLine, _mergeCandidate.Properties), _featureCollections);
                    var updateEndPointsResult = _geoJsonController.Update((IAssociatedElement)geoElement);
                    if (updateEndPointsResult.Status != Statuses.ResourceAccess.Ok)
                    {
                        return updateEndPointsResult;
                    }

                    // The flag is set only after the update succeeds, so a failure while removing
                    // the selected line still causes a resync.
                    _needUpdate = true;
                    return RemoveFeature(_selectedFeature);
                }
            }

            return new ResourceOperationResult(-1, Statuses.ResourceAccess.Error, "Wrong merge way");
        }

        /// <summary>
        /// A feature with a data id is removed through the controller. A free drawing is removed
        /// from the local collections, which are then saved.
        /// </summary>
        private ResourceOperationResult RemoveFeature(Feature feature)
        {
            if (FeatureHelper.TryGetCurrentDataId(feature, out var dataId))
            {
                return _geoJsonController.Remove(dataId, _geoJsonId.ToList());
            }
            
            FeatureCollectionsHelper.TryRemoveFreeElementFeature(
                _featureCollections, 
                _geoElementFactory.Create(_geoJsonId, -1, feature, _featureCollections));
            return _geoJsonController.SaveDrawingCollectionToRemote(_featureCollections);
        }

        /// <summary>
        /// The merged line takes its points from ResultPointsOfMerge and keeps the given
        /// properties.
        /// </summary>
        private Feature GetFeatureAfterMerge(LineString selectedLine, LineString candidateLine, IDictionary<string, object> properties)
        {
            var resultPoints = ResultPointsOfMerge(selectedLine, candidateLine);
            var lineStringGeometry = new LineString(resultPoints);
            return new Feature(lineStringGeometry, properties);            
        }
        
        /// <summary>
        /// The selected line's data children are scanned for a point on the joining end, which is
        /// the start for left ways and the end for right ways. Only the first such point is
        /// handled. When there are no children or no match, Ok is returned with nothing changed.
        /// </summary>
        private ResourceOperationResult UpdateEndPointsOfSelectedLine()
        {
            var parentsDataId = FeatureHelper.GetDataChildren(_selectedFeature);
            if (parentsDataId.Length == 0)
            {
                return new ResourceOperationResult(-1, Statuses.ResourceAccess.Ok, "");
            }
            
            var selectedLineCoords = FeatureHelper.GetLineCoordinates(_selectedFeature).ToList();
            var candidateCoords = FeatureHelper.GetLineCoordinates(_mergeCandidate).ToList();
            var parentFeatures = FeatureCollectionsHelper.FindElementFeatures(_featureCollections, parentsDataId);
            foreach (var parentFeature in parentFeatures)
            {
                if (!FeatureHelper.TryGetPointCoordinates(parentFeature, out var pointCoords))
                {
                    continue;
                }
                
                if ((_mergeWay.Equals(MergeWay.LeftJunctionLeftElement) || _mergeWay.Equals(MergeWay.LeftJunctionRightElement)))
                {
                    if (FeatureHelper.IsPointsEquals(pointCoords, selectedLineCoords.FirstOrDefault()))
                    {
                        return UpdateCoordinateBy(selectedLineCoords, 0, candidateCoords);
                    }
                }
                
                if ((_mergeWay.Equals(MergeWay.RightJunctionLeftElement) || _mergeWay.Equals(MergeWay.RightJunctionRightElement)))
                {
                    if (FeatureHelper.IsPointsEquals(pointCoords, selectedLineCoords.LastOrDefault()))
                    {
                        return UpdateCoordinateBy(selectedLineCoords, selectedLineCoords.Count - 1, candidateCoords);
                    }
                }
            }

            return new ResourceOperationResult(-1, Statuses.ResourceAccess.Ok, "");
        }
        
        
        /// <summary>
        /// Left-element ways move the vertex to the candidate's first point, and right-element ways
        /// move it to the candidate's last point. The whole selected line is then sent as an update
        /// with its own properties.
        /// </summary>
        private ResourceOperationResult UpdateCoordinateBy(IList<IPosition> selectedLineCoords, int index, IList<IPosition> candidateCoords)
        {
            selectedLineCoords[index] =
                _mergeWay.Equals(MergeWay.LeftJunctionLeftElement) ||
                _mergeWay.Equals(MergeWay.RightJunctionLeftElement)
                    ? candidateCoords.FirstOrDefault()
                    : candidateCoords.LastOrDefault();

            var lineStringGeometry = new LineString(selectedLineCoords);
            var geoElement =
                _geoElementFactory.Create(_geoJsonId, -1, new Feature(lineStringGeometry, _selectedFeature.Properties),
                    _featureCollections);
            return _geoJsonController.Update((IAssociatedElement)geoElement);
        }
        
        /// <summary>
        /// Worked example with selected S0,S1,S2 and candidate C0,C1. LeftJunctionLeftElement gives
        /// S2,S1,C0,C1. LeftJunctionRightElement gives S2,S1,C1,C0. RightJunctionLeftElement gives
        /// S0,S1,C0,C1. RightJunctionRightElement gives S0,S1,C1,C0.
        /// </summary>
        private IList<IPosition> ResultPointsOfMerge(LineString selectedLine, LineString candidateLine)
        {
            var resultPoints = new List<IPosition>();

            if (_mergeWay.Equals(MergeWay.LeftJunctionLeftElement) ||
                _mergeWay.Equals(MergeWay.LeftJunctionRightElement))
            {
                // из выбранной точки удаляется первая, т.к. она точно не совпадает ни с первой, ни с последней точкой кандидата
                resultPoints.AddRange(selectedLine.Coordinates.ToList().GetRange(1, selectedLine.Coordinates.Count - 1));
                // выбранная, в которой удалили первую точку реверсится
                resultPoints.Reverse();
            }
            else
            {
                // из выбранной точки удаляется последняя, т.к. она точно не совпадает ни с первой, ни с последней точкой кандидата
                resultPoints.AddRange(selectedLine.Coordinates.ToList().GetRange(0, selectedLine.Coordinates.Count - 1));
            }

            if (_mergeWay.Equals(MergeWay.LeftJunctionLeftElement) ||
                _mergeWay.Equals(MergeWay.RightJunctionLeftElement))
            {
                // final selected points here
                resultPoints.AddRange(candidateLine.Coordinates.ToList());
            }
            else
            {
                // Selected.Count - 1 is the number of selected points already in the list, so this
                // reversal covers exactly the candidate's points.
                resultPoints.AddRange(candidateLine.Coordinates.ToList());
                // final selected points + revert candidate points here
                resultPoints.Reverse(selectedLine.Coordinates.Count - 1, candidateLine.Coordinates.Count);
            }

            return resultPoints;
        }

        private void RaiseErrorEvent(string errorMsg)
        {
            OnError?.Invoke(this, errorMsg);
        }

        private void RaiseCancelledEvent()
        {
            OnCancelled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Subscribers receive a new list holding the controller's collections, not the returned
        /// list itself.
        /// </summary>
        private void RaiseSuccessEvent(IList<FeatureCollection> featureCollections)
        {
            OnSuccess?.Invoke(this, new List<FeatureCollection>(featureCollections));
        }
    }
}
