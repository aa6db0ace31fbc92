using GeoJson.Net.Feature;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Operations;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using System;
using System.Collections.Generic;

namespace Zenralix.Implementations.Components.BusinessLogics.GeoJsonBusinessLogics.Standard.Operations
{
    /// <inheritdoc cref="IAssociateOperation" />
    /// <summary>
    /// GeoJson Standard implementation.
    /// </summary>
    public class AssociateOperationStandard : IAssociateOperation
    {
        /// <summary>
        /// Default error message for already associated error.
        /// </summary>
        private const string AlreadyAssociatedErrorMsg = "You are going to change coordinates in target object. Are you sure you want to proceed?";

        /// <summary>
        /// The geo json controller instance.
        /// </summary>
        private readonly IGeoJsonController _geoJsonController;

        /// <summary>
        /// The geo json element factory.
        /// </summary>
        private readonly IGeoElementFactory _geoElementFactory;

        /// <summary>
        /// The current feature collections.
        /// </summary>
        private IList<FeatureCollection> _featureCollections;

        /// <summary>
        /// The current feature.
        /// </summary>
        private Feature _feature;

        /// <summary>
        /// The associatable record.
        /// </summary>
        private AssociatableRecord _recordForAssociation;

        /// <summary>
        /// The optional parent record.
        /// </summary>
        private ParentRecord _parentRecord;

        /// <summary>
        /// The current geoJson id.
        /// </summary>
        private int _geoJsonId;

        /// <summary>
        /// The current geo element.
        /// </summary>
        private IGeoElement _geoElement;

        /// <summary>
        /// Is current operation an association.
        /// </summary>
        private bool _isAssociation;

        /// <summary>
        /// Is needed synchronization after operation.
        /// </summary>
        private bool _needSync;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssociateOperationStandard"/> class.
        /// </summary>
        /// <param name="geoJsonController">The geo json controller instance.</param>
        public AssociateOperationStandard(IGeoJsonController geoJsonController, IGeoElementFactory geoElementFactory)
        {
            _geoJsonController = geoJsonController;
            _geoElementFactory = geoElementFactory;
        }

        /// <summary>
        /// Fires when occurred already associated error.
        /// </summary>
        public event EventHandler<Tuple<string, Action<bool>>> OnAlreadyAssociatedError;

        /// <summary>
        /// Fires when some error occurs.
        /// </summary>
        public event EventHandler<string> OnError;

        /// <summary>
        /// Fires when operation cancelled.
        /// </summary>
        public event EventHandler OnCancelled;

        /// <summary>
        /// Fires when operation was successful.
        /// </summary>
        public event EventHandler<IList<FeatureCollection>> OnSuccess;

        /// <inheritdoc />
        public void Associate(int geoJsonId,
            IList<FeatureCollection> featureCollections,
            Feature feature,
            AssociatableRecord record,
            ParentRecord parentRecord)
        {
            _geoJsonId = geoJsonId;
            _featureCollections = featureCollections;
            _feature = feature;
            _recordForAssociation = record;
            _parentRecord = parentRecord;
            // Captured before any change, because the relation processing after a successful
            // associate depends on whether the feature was neither associated nor linked at entry.
            _isAssociation = !FeatureHelper.IsAssociated(feature) && !FeatureHelper.IsLinked(feature);

            Associate();
        }

        /// <summary>
        /// Starts own association according pas.
        /// </summary>
        private void Associate()
        {
            InitGeoElement();
            // The first attempt passes false so a record that already has coordinates comes back
            // as Conflict (the server asks for force) instead of being overwritten.
            var operationResult = _geoJsonController.Associate(_geoElement, _recordForAssociation, _parentRecord, false);
            switch (operationResult.Status)
            {
                case Statuses.ResourceAccess.Conflict:
                    // Stops here and waits. The confirmation callback later resumes through
                    // ForceAssociate, which reuses the state stored in the fields, so another
                    // Associate call before the answer replaces that state.
                    RaiseNeedConfirmAssociateEvent(operationResult.ErrorMessage);
                    return;
                case Statuses.ResourceAccess.Ok:
                    if (_isAssociation)
                    {
                        // Runs only when the feature was neither associated nor linked before,
                        // since only then can it still be a free helper element.
                        operationResult = RemoveFreeElementAndProcessRelations((int)operationResult.Id);
                        if (operationResult.Status != Statuses.ResourceAccess.Ok)
                        {
                            RaiseErrorEvent(operationResult.ErrorMessage);
                            // An error after the remote state has already changed still syncs and
                            // reports success, so the view reflects what was written. Without that
                            // change, only the error is reported.
                            if(!_needSync)
                                return;
                        }
                    }

                    // Sync comes before GetGeoJson, so the success event carries the refreshed
                    // collections, not the caller's local ones.
                    _geoJsonController.SyncGeoJson(_geoJsonId);
                    RaiseSuccessEvent(_geoJsonController.GetGeoJson(_geoJsonId));
                    break;
                default:
                    RaiseErrorEvent(operationResult.ErrorMessage);
                    break;
            }
        }

        /// <summary>
        /// Creates the current geo element.
        /// </summary>
        private void InitGeoElement()
        {
            // The -1 id is passed for every element created by this class.
            _geoElement = _geoElementFactory.Create(_geoJsonId, -1, _feature, _featureCollections);
        }

        /// <summary>
        /// Raises event for need confirm operation.
        /// </summary>
        /// <param name="operationResultMessage">The confirmation message.</param>
        private void RaiseNeedConfirmAssociateEvent(string operationResultMessage)
        {
            // An empty or null message from the controller falls back to the default confirmation
            // text.
            OnAlreadyAssociatedError?.Invoke(this, new Tuple<string, Action<bool>>(string.IsNullOrEmpty(operationResultMessage) ? AlreadyAssociatedErrorMsg : operationResultMessage, OnConfirmForceAssociateResult));
        }

        /// <summary>
        /// Processes the association confirmation result.
        /// </summary>
        /// <param name="isConfirm">The confirmation result flag.</param>
        private void OnConfirmForceAssociateResult(bool isConfirm)
        {
            if (isConfirm)
                ForceAssociate();
            else
                RaiseCancelledEvent();
        }

        /// <summary>
        /// Starts own forced association.
        /// </summary>
        private void ForceAssociate()
        {
            // true overwrites the coordinates the user has just confirmed may change, so
            // Conflict is not expected and falls to the error branch.
            var operationResult = _geoJsonController.Associate(_geoElement, _recordForAssociation, _parentRecord, true);
            switch (operationResult.Status)
            {
                case Statuses.ResourceAccess.Ok:
                    if (_isAssociation)
                    {
                        // Same relation handling as the first attempt, with the id of the
                        // associated record.
                        operationResult = RemoveFreeElementAndProcessRelations((int)operationResult.Id);
                        if (operationResult.Status != Statuses.ResourceAccess.Ok)
                        {
                            RaiseErrorEvent(operationResult.ErrorMessage);
                            if(!_needSync)
                                return;
                        }
                    }

                    _geoJsonController.SyncGeoJson(_geoJsonId);
                    RaiseSuccessEvent(_geoJsonController.GetGeoJson(_geoJsonId));
                    break;
                default:
                    RaiseErrorEvent(operationResult.ErrorMessage);
                    break;
            }
        }

        /// <summary>
        /// Processes relations of associatable element.
        /// </summary>
        /// <returns>The result of operation.</returns>
        private ResourceOperationResult RemoveFreeElementAndProcessRelations(int associatedDataId)
        {
            // A false result means the element was not a removable free element. Only a FreePoint
            // is then turned into parent links, and any other element goes straight to saving.
            if (!FeatureCollectionsHelper.TryRemoveFreeElementFeature(_featureCollections, _geoElement))
            {
                if (_geoElement is FreePoint freePoint)
                {
                    var parents = FeatureHelper.GetParentsDataId(_feature);
                    // With no parent data ids on the feature, the curve point found for this free
                    // point is first created as a non-drawing element, and its new id becomes the
                    // single parent.
                    if (parents.Length == 0)
                    {
                        var curvePointFree = FeatureCollectionsHelper.FindCurvePointFreeParent(_featureCollections, freePoint);
                        var geoElement = _geoElementFactory.Create(_geoJsonId, -1, curvePointFree, _featureCollections);
                        var operationResult = _geoJsonController.CreateNotDrawingElement(_geoJsonId, geoElement);
                        if (operationResult.Status != Statuses.ResourceAccess.Ok)
                            return operationResult;
                        // Set as soon as the element exists remotely, so that a failure in the
                        // later parent request still leads the caller to sync and report success,
                        // keeping the map in step with the created element.
                        _needSync = true;
                        var freePointId = (int)operationResult.Id;
                        // The new element now exists remotely, so its local free feature is
                        // dropped before the collections are saved below.
                        FeatureCollectionsHelper.TryRemoveFreeElementFeature(_featureCollections, geoElement);
                        operationResult = _geoJsonController.RequestAddParents(_geoJsonId, associatedDataId, new[] { freePointId });
                        if (operationResult.Status != Statuses.ResourceAccess.Ok)
                            return operationResult;
                    }
                    else
                    {
                        var operationResult = _geoJsonController.RequestAddParents(_geoJsonId, associatedDataId, parents);
                        if (operationResult.Status != Statuses.ResourceAccess.Ok)
                            return operationResult;
                        // Set only after the parent request succeeds, unlike the branch above, so
                        // a failed request here produces just the error event with no sync.
                        _needSync = true;
                    }
                }
            }

            // Runs on every path that reaches here, including when the free feature was removed,
            // so local removals are always saved.
            return _geoJsonController.SaveDrawingCollectionToRemote(_featureCollections);
        }

        /// <summary>
        /// Raises event for some error.
        /// </summary>
        private void RaiseErrorEvent(string errorMsg)
        {
            OnError?.Invoke(this, errorMsg);
        }

        /// <summary>
        /// Raises event for operation canceled.
        /// </summary>
        private void RaiseCancelledEvent()
        {
            OnCancelled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises success event.
        /// </summary>
        private void RaiseSuccessEvent(IList<FeatureCollection> featureCollections)
        {
            OnSuccess?.Invoke(this, featureCollections);
        }
    }
}
