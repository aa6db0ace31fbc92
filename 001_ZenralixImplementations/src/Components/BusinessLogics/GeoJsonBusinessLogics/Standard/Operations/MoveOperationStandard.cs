/*
 * Applies a move of map elements in one geoJson and sends the changes to the controller. Move
 * keeps the geoJson id, the feature collections and the moved elements in fields that each private
 * step reads, so a new call replaces the previous call's state. The new positions are first
 * written into the collections and cached. Then the updates for points and polylines that need
 * them are requested, and the drawing collection is saved if a moved element belongs to it. Only
 * when that ends with Available is the geoJson synced and OnSuccess raised with its fetched
 * collections; otherwise OnError gets the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Operations;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Implementations.Components.BusinessLogics.GeoJsonBusinessLogics.Standard.Operations;

public class MoveOperationStandard : IMoveOperation
{
    /// <summary>
    /// -1 is both the id of the starting result in RequestGeoJsonUpdate and the field id given to
    /// the element factory.
    /// </summary>
    private const int DefaultId = -1;
    
    private readonly IGeoJsonController _geoJsonController;
    private readonly IGeoElementFactory _geoElementFactory;
    private int _geoJsonId;
    private IList<FeatureCollection> _featureCollections;
    private IList<GeoJsonElement> _geoJsonElements;
    
    public MoveOperationStandard(IGeoJsonController geoJsonController, IGeoElementFactory geoElementFactory)
    {
        _geoJsonController = geoJsonController;
        _geoElementFactory = geoElementFactory;
    }

    public event EventHandler<string> OnError;
    public event EventHandler<IList<FeatureCollection>> OnSuccess;

    public void Move(int geoJsonId, 
        IList<FeatureCollection> featureCollections, 
        IList<GeoJsonElement> geoJsonElements)
    {
        _geoJsonId = geoJsonId;
        _featureCollections = featureCollections;
        _geoJsonElements = geoJsonElements;
        MoveElements();
    }
    
    private void MoveElements()
    {
        EditFeatureCollections();
        if (!SendGeoJsonUpdate()) return;
        _geoJsonController.SyncGeoJson(_geoJsonId);
        RaiseSuccessEvent(_geoJsonController.GetGeoJson(_geoJsonId));
    }
    
    /// <summary>
    /// The edits run before any request, so FindElementFeature in the later steps reads the
    /// collections as the helper left them after the move. The collections are then cached under
    /// the geoJson id.
    /// </summary>
    private void EditFeatureCollections()
    {
        foreach (var element in _geoJsonElements)
        {
            FeatureCollectionsHelper.EditGeoElementFeature(_featureCollections, element);
        }
        _geoJsonController.CacheGeoJson(_geoJsonId, _featureCollections);
    }
    
    private Feature FindElementFeature(GeoJsonElement geoJsonElement)
    {
        return FeatureCollectionsHelper.FindElementFeature(_featureCollections, geoJsonElement);
    }

    /// <summary>
    /// Only an Available status counts as success. Any other status raises OnError, with "Unknown
    /// error" when the result has no message, and stops MoveElements before it syncs.
    /// </summary>
    private bool SendGeoJsonUpdate()
    {
        var result = RequestGeoJsonUpdate();
        if (result.Status == Interfaces.Components.Globals.Statuses.ResourceAccess.Available)
        {
            return true;
        }

        RaiseErrorEvent(result.ErrorMessage ?? "Unknown error");
        return false;
    }

    /// <summary>
    /// The result starts as Available with an empty message, and each failing call overwrites it,
    /// so when two updates fail the later one is reported. Points are handled before polylines. A
    /// failed drawing save is returned in place of that result, and a successful one leaves the
    /// result unchanged.
    /// </summary>
    private ResourceOperationResult RequestGeoJsonUpdate()
    {
        var result = new ResourceOperationResult(DefaultId, Interfaces.Components.Globals.Statuses.ResourceAccess.Available, "");
        FeatureCollectionsHelper.TryGetDrawingCollectionId(_featureCollections, out var drawingCollectionId);
        // This is computed before any request. It is true when any moved element carries the
        // drawing collection's id, and it decides below whether the whole drawing collection is
        // saved.
        var isDrawingExists = _geoJsonElements.Any(x => x.CollectionId == drawingCollectionId);
        
        foreach (var point in _geoJsonElements.OfType<GeoJsonPoint>())
        {
            var feature = FindElementFeature(point);
            // A point with parents is a curve point on lines: the lines it was moved off are
            // dropped from its parents first, then its new place is stored like any element's.
            if (FeatureHelper.GetParentsDataId(feature).Length > 0)
            {
                UpdateRefsForElement(feature, ref result);
            }

            // A curve point that is also associated or linked takes both branches, so its stale
            // parents are dropped first and then the element itself is updated.
            if (FeatureHelper.IsAssociated(feature) || FeatureHelper.IsLinked(feature))
            {
                UpdateAssociatedElement(feature, ref result);
            }
        }
        
        foreach (var polyline in _geoJsonElements.OfType<GeoJsonPolyline>())
        {
            var feature = FindElementFeature(polyline);
            if (FeatureHelper.IsAssociated(feature) || FeatureHelper.IsLinked(feature))
            {
                UpdateAssociatedElement(feature, ref result);
            }
        }

        if (isDrawingExists)
        {
            var drawingResult = _geoJsonController.SaveDrawingCollectionToRemote(_featureCollections);
            if (drawingResult.Status != Interfaces.Components.Globals.Statuses.ResourceAccess.Available)
            {
                return drawingResult;
            }
        }

        return result;
    }

    /// <summary>
    /// Drops the parents whose line no longer holds the point's new coordinates. For example, a
    /// point moved from (10,20) to (12,20) whose parent line passes through (0,0) and (10,20) loses
    /// that parent. A parent without line coordinates is kept. Nothing is sent when the current
    /// data id or the point coordinates can't be read.
    /// </summary>
    private void UpdateRefsForElement(Feature feature, ref ResourceOperationResult result)
    {
        if (!FeatureHelper.TryGetCurrentDataId(feature, out var elementId) ||
            !FeatureHelper.TryGetPointCoordinates(feature, out var coordinates))
        {
            return;
        }
        
        var parentIds = FeatureHelper.GetParentsDataId(feature);
        var invalidParentIds = new List<int>();
        
        foreach (var parentId in parentIds)
        {
            var parentFeature = FeatureCollectionsHelper.FindElementFeature(_featureCollections, parentId);
            if (FeatureHelper.TryGetLineCoordinates(parentFeature, out var lineCoordinates))
            {
                var doesntContainCoordinatesInLine =
                    !lineCoordinates.Any(x => FeatureHelper.IsPointsEquals(x, coordinates));
                if (doesntContainCoordinatesInLine)
                {
                    invalidParentIds.Add(parentId);
                }
            }
        }

        // Removal is requested once for all stale parents, and only a failure replaces result.
        if (invalidParentIds.Count > 0)
        {
            var removeResult = 
                _geoJsonController.RequestRemoveFromParents(_geoJsonId, elementId, invalidParentIds);
            if (removeResult.Status != Interfaces.Components.Globals.Statuses.ResourceAccess.Available)
            {
                result = removeResult;
            }
        }
    }

    private void UpdateAssociatedElement(Feature feature, ref ResourceOperationResult result)
    {
        var updateResult = _geoJsonController.Update(GetAssociatedElement(feature));
        if (updateResult.Status != Interfaces.Components.Globals.Statuses.ResourceAccess.Available)
        {
            result = updateResult;
        }
    }
    
    /// <summary>
    /// The cast assumes the factory builds an IAssociatedElement for an associated or linked
    /// feature.
    /// </summary>
    private IAssociatedElement GetAssociatedElement(Feature feature)
    {
        return (IAssociatedElement)_geoElementFactory
            .Create(_geoJsonId, DefaultId, feature, _featureCollections);
    }
    
    private void RaiseErrorEvent(string errorMsg)
    {
        OnError?.Invoke(this, errorMsg);
    }

    private void RaiseSuccessEvent(IList<FeatureCollection> featureCollections)
    {
        OnSuccess?.Invoke(this, featureCollections);
    }
}
