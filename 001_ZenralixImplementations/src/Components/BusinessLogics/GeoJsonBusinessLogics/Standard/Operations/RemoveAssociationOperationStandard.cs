/*
 * Removes the association of one map feature after the user confirms and puts the element back on
 * the map as a free element. RemoveAssociation only stores the geoJson id, the collections and the
 * feature, then raises OnRequestConfirmation. The work runs when the subscriber calls the callback
 * carried in that event, and a false answer raises OnCancelled instead. On confirmation the
 * associated element is built from the feature, removed through the controller and re-added as a
 * free element. The geoJson is then synced, and OnSuccess is raised with its fetched collections.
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
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Implementations.Components.BusinessLogics.GeoJsonBusinessLogics.Standard.Operations;

public class RemoveAssociationOperationStandard : IRemoveAssociationOperation
{
    private const string ConfirmRemoveAssociationMessageForLink =
        "You are going to remove current association and delete all child segments for the link. " +
        "Are you sure you want to proceed?";
    private const string ConfirmRemoveAssociationMessageForPoint =
        "You are going to remove current association. " +
        "Are you sure you want to proceed?";
        
    private readonly IGeoJsonController _geoJsonController;
    private readonly IGeoElementFactory _geoElementFactory;
    private int _geoJsonId;
    private IList<FeatureCollection> _featureCollections;
    private Feature _feature;
    private IAssociatedElement _associatedElement;

    public RemoveAssociationOperationStandard(IGeoJsonController geoJsonController, IGeoElementFactory geoElementFactory)
    {
        _geoJsonController = geoJsonController;
        _geoElementFactory = geoElementFactory;
    }

    /// <summary>
    /// The tuple carries the message and the callback. Without a subscriber, or if the callback is
    /// never called, nothing happens beyond storing the arguments.
    /// </summary>
    public event EventHandler<Tuple<string, Action<bool>>> OnRequestConfirmation;
    public event EventHandler<string> OnError;
    public event EventHandler OnCancelled;
    public event EventHandler<IList<FeatureCollection>> OnSuccess;
    
    public void RemoveAssociation(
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
        // Only Point geometry gets the short message. Any other geometry gets the one warning that
        // the child segments of a link are deleted.
        var confirmMessage = _feature.Geometry is GeoJson.Net.Geometry.Point
            ? ConfirmRemoveAssociationMessageForPoint
            : ConfirmRemoveAssociationMessageForLink;
        OnRequestConfirmation?.Invoke(this,
            new Tuple<string, Action<bool>>(confirmMessage, OnConfirmRemoveAssociationResult));
    }

    private void OnConfirmRemoveAssociationResult(bool isConfirm)
    {
        if (isConfirm)
        {
            // InitAssociatedElement must come first, because the removal reads CurrentDataId and
            // the geometry built for the free element reads _associatedElement.
            InitAssociatedElement();
            RemoveAssociation();
        }
        else
        {
            RaiseCancelledEvent();
        }
    }

    private void InitAssociatedElement()
    {
        _associatedElement = (IAssociatedElement)_geoElementFactory
            .Create(geoJsonId: _geoJsonId, 
                fieldId: -1, 
                feature: _feature, 
                featureCollections: _featureCollections);
    }

    /// <summary>
    /// A failed removal raises OnError and stops. A failure to re-add the element or to sync is
    /// only reported through OnError, and OnSuccess is still raised afterwards, so a subscriber can
    /// receive both. The sync counts as successful when its status is Updated or NotModified, while
    /// the other calls expect Available.
    /// </summary>
    private void RemoveAssociation()
    {
        var removeCurrent = _geoJsonController.Remove(
            _associatedElement.CurrentDataId, 
            _geoJsonId.ToList());
        if (removeCurrent.Status != Statuses.ResourceAccess.Available)
        {
            RaiseErrorEvent(removeCurrent.ErrorMessage);
            return;
        }

        var removeFreeElement = AddFreeElement();
        if (removeFreeElement.Status != Statuses.ResourceAccess.Available)
        {
            RaiseErrorEvent(removeFreeElement.ErrorMessage);
        }

        var syncResult = _geoJsonController.SyncGeoJson(_geoJsonId);
        if (syncResult.Status != Statuses.ResourceAccess.Updated && syncResult.Status != Statuses.ResourceAccess.NotModified)
        {
            RaiseErrorEvent(syncResult.ErrorMessage);
        }
        RaiseSuccessEvent(_geoJsonController.GetGeoJson(_geoJsonId));
    }
    
    /// <summary>
    /// A feature with parents is rebuilt as a new non-drawing element, and the parents are then
    /// added to the id that the create result returns; a failed create skips adding the parents. A
    /// feature without parents is appended to the local drawing collection, and the whole drawing
    /// collection is then saved remotely.
    /// </summary>
    private ResourceOperationResult AddFreeElement()
    {
        var geometry = CreateElementGeometry();
        var parentIds = FeatureHelper.GetParentsDataId(_feature);
        if (parentIds.Length > 0)
        {
            // Creating and then adding new free element
            var element = _geoElementFactory.Create(_geoJsonId, -1, new Feature(geometry), _featureCollections);
            var createResult = _geoJsonController.CreateNotDrawingElement(_geoJsonId, element);
            if (createResult.Status != Statuses.ResourceAccess.Available)
            {
                return createResult;
            }

            return _geoJsonController.RequestAddParents(_geoJsonId, (int)createResult.Id, parentIds);
        }
    
        // Adding element feature itself to drawing collection model
        FeatureCollectionsHelper
            .GetDrawingCollection(_featureCollections)
            .Features.Add(new Feature(geometry));
        return _geoJsonController.SaveDrawingCollectionToRemote(_featureCollections);
    }

    private IGeometryObject CreateElementGeometry()
    {
        // Lines get a LineString built here, and every other associated element gets the geometry
        // that GeoElementHelper derives from it.
        if (_associatedElement is AssociatedLine line)
        {
            return CreateLineStringGeometry(line);
        }
        return GeoElementHelper.CreateFeatureGeometry(_associatedElement);
    }

    private LineString CreateLineStringGeometry(AssociatedLine line)
    {
        // The type check is an exact, case-sensitive match on "link". A link's line is joined from
        // the segments of its child features, found by ChildrenIds, while any other line keeps its
        // own points.
        if (line.Type.Equals("link"))
        {
            return GeoElementHelper.CreateLineStringGeometry(AppendChildrenLineSegments(line.ChildrenIds));
        }
        return GeoElementHelper.CreateLineStringGeometry(line.Points);
    }

    private IList<Coordinates> AppendChildrenLineSegments(IList<int> childrenIds)
    {
        var childrenFeatures = FeatureCollectionsHelper
            .FindElementFeatures(_featureCollections, childrenIds);
        var appender = new LineSegmentsAppender();
        return appender.Append(childrenFeatures);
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
