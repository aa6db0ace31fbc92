/*
 * Deletes one feature from the map after the user confirms. Remove stores the geoJson id, the
 * collections and the feature, then raises OnRequestConfirmation with a callback: true runs the
 * removal and false raises OnCancelled. Associated or linked features are removed through the
 * controller. A curve point without an association is cut out of its parent line, and any other
 * free element is removed from the drawing collection, which is then saved. After a successful
 * removal the geoJson is synced and OnSuccess gets its fetched collections, while a failure raises
 * OnError and stops there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Operations;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Implementations.Components.BusinessLogics.GeoJsonBusinessLogics.Standard.Operations;

public class RemoveFromMapOperationStandard : IRemoveFromMapOperation
{
    private const string ConfirmRemoveMessage = "Are you sure you want to delete the element from the map?";
    
    private readonly IGeoJsonController _geoJsonController;
    private readonly IGeoElementFactory _geoElementFactory;
    private int _geoJsonId;
    private IList<FeatureCollection> _featureCollections;
    private Feature _feature;

    public RemoveFromMapOperationStandard(IGeoJsonController geoJsonController, IGeoElementFactory geoElementFactory)
    {
        _geoJsonController = geoJsonController;
        _geoElementFactory = geoElementFactory;
    }

    public event EventHandler<Tuple<string, Action<bool>>> OnRequestConfirmation;
    public event EventHandler<string> OnError;
    public event EventHandler OnCancelled;
    public event EventHandler<IList<FeatureCollection>> OnSuccess;

    public void Remove(
        int geoJsonId, 
        IList<FeatureCollection> featureCollections,
        Feature feature)
    {
        _geoJsonId = geoJsonId;
        _featureCollections = featureCollections;
        _feature = feature;
        RaiseRequestConfirmationEvent();
    }

    private void RaiseRequestConfirmationEvent()
    {
        OnRequestConfirmation?.Invoke(this,
            new Tuple<string, Action<bool>>(ConfirmRemoveMessage, OnConfirmRemoveResult));
    }
    
    private void OnConfirmRemoveResult(bool isConfirm)
    {
        if (isConfirm)
        {
            RemoveMapElement();
        }
        else
        {
            RaiseCancelledEvent();
        }
    }
    
    private void RemoveMapElement()
    {
        if (!RemoveElement()) return;
        // The sync result is not checked, so OnSuccess follows whenever the removal itself
        // succeeded.
        _geoJsonController.SyncGeoJson(_geoJsonId);
        RaiseSuccessEvent(_geoJsonController.GetGeoJson(_geoJsonId));
    }

    private bool RemoveElement()
    {
        if (FeatureHelper.IsAssociated(_feature) || FeatureHelper.IsLinked(_feature))
        {
            return RemoveAssociatedElement();
        }
        return RemoveFreeElementOrCurvePoint();
    }
    
    /// <summary>
    /// The parent list sent with the id decides what the element is removed from. A Point with
    /// parents is a curve point and is removed from those parents; anything else is removed from
    /// the geoJson, with _geoJsonId.ToList() as the list. For example, an associated point with
    /// parents 7 and 9 is removed from 7 and 9, while an associated polyline is removed from the
    /// geoJson.
    /// </summary>
    private bool RemoveAssociatedElement()
    {
        var currentDataId = FeatureHelper.GetCurrentDataId(_feature);
        var isRemovingCurvePoint = _feature.Geometry is GeoJson.Net.Geometry.Point &&
                                   FeatureHelper.GetParentsDataId(_feature).Length > 0;
        var parentIds = isRemovingCurvePoint
            ? FeatureHelper.GetParentsDataId(_feature).ToList()
            : _geoJsonId.ToList();
        var result = _geoJsonController.Remove(currentDataId, parentIds);
        if (result.Status != Interfaces.Components.Globals.Statuses.ResourceAccess.Available)
        {
            RaiseErrorEvent(result.ErrorMessage);
            return false;
        }
        return true;
    }
    
    private bool RemoveFreeElementOrCurvePoint()
    {
        ResourceOperationResult result;
        var parentIds = FeatureHelper.GetParentsDataId(_feature);
        if (parentIds.Length > 0)
        {
            // Only the first parent is edited: the point is cut from that parent's line, and the
            // parent is sent as an updated associated element. Without parents, the element leaves
            // the local drawing collection before the whole collection is saved.
            var parentFeature = FeatureCollectionsHelper.FindElementFeature(_featureCollections, parentIds.FirstOrDefault());
            var modifiedParent = FeatureHelper.RemoveLineSubPoint(parentFeature, _feature);
            result = _geoJsonController.Update(GetAssociatedElement(modifiedParent));
        }
        else
        {
            RemoveFreeElement();
            result = _geoJsonController.SaveDrawingCollectionToRemote(_featureCollections);
        }
        
        if (result.Status != Interfaces.Components.Globals.Statuses.ResourceAccess.Available)
        {
            RaiseErrorEvent(result.ErrorMessage);
            return false;
        }

        return true;
    }
    
    private void RemoveFreeElement()
    {
        var drawFeatureCollection = FeatureCollectionsHelper.GetDrawingCollection(_featureCollections);
        if (drawFeatureCollection != null)
        {
            // The index is used only when the lookup succeeds and falls inside the features list.
            // Otherwise the feature is treated as a point on a drawing line and removed from it.
            // When there is no drawing collection nothing changes locally, and
            // RemoveFreeElementOrCurvePoint still saves.
            if (FeatureCollectionHelper.TryGetIndex(drawFeatureCollection, _feature, out var index) &&
                index >= 0 && index < drawFeatureCollection.Features.Count)
            {
                drawFeatureCollection.Features.RemoveAt(index);
            }
            else
            {
                FeatureCollectionHelper.RemoveLineSubPoint(drawFeatureCollection, _feature);
            }
        }
    }
    
    private IAssociatedElement GetAssociatedElement(Feature feature)
    {
        return (IAssociatedElement)_geoElementFactory
            .Create(_geoJsonId, -1, feature, _featureCollections);
    }
    
    private void RaiseErrorEvent(string errorMsg)
    {
        OnError?.Invoke(this, errorMsg);
    }
    
    private void RaiseCancelledEvent()
    {
        OnCancelled?.Invoke(this, EventArgs.Empty);
    }
    
    private void RaiseSuccessEvent(IList<FeatureCollection> featureCollections)
    {
        OnSuccess?.Invoke(this, featureCollections);
    }
}
