/*
 * Manages map edits on a loaded set of GeoJSON feature collections. It loads and syncs the
 * collections through the GeoJSON controller, tracks the selected element and a chosen
 * sub-feature, and builds context-menu actions for a click. Each edit (associate, remove
 * association, remove from map, move, break, merge) is handed to an injected operation object. The
 * operations report back through events wired in SetContract: success handlers replace
 * FeatureCollections with the returned result and forward it to the contract, which receives every
 * UI callback. TryRunOperation guards a shared flag so two operations cannot start at once, and a
 * break that first needs its break point associated is deferred and replayed after the association
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GeoJson.Net;
using GeoJson.Net.Feature;
using GeoJson.Net.Geometry;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;
using Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Operations;
using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Permissions.Controllers;
using Zenralix.Interfaces.Components.Custom.Permissions.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Utils.Helpers;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.JsEnvironments;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.CommonComponents.IL10NProviders;

namespace Zenralix.Implementations.Components.BusinessLogics.GeoJsonBusinessLogics.Standard;

/// <summary>
/// Selection, pending-break and operation-running state live in instance fields, so all calls on
/// one instance share them. SetContract must be called before operation results reach the UI,
/// because every callback goes through the nullable contract.
/// </summary>
public class GeoJsonBusinessLogicStandard : IGeoJsonBusinessLogic
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<GeoJsonBusinessLogicStandard>();

    /// <summary>
    /// Reported when the point at the line's first coordinate belongs to another object type than
    /// the field's Point A. The next message covers Point B, and the third replaces either of them
    /// when both ends mismatch (see GetFilledFieldsForLine).
    /// </summary>
    private const string WrongAssociationForPointA = "Please change association for Point A to match with target link configuration.";
    private const string WrongAssociationForPointB = "Please change association for Point B to match with target link configuration.";
    private const string WrongAssociationForEndPoints = "Please change association for Point A and Point B to match with target link configuration.";

    /// <summary>
    /// Shown by InvokeQuickAssociation when the permission check on the target object type fails:
    /// the create text for add-new, the update text otherwise.
    /// </summary>
    private const string NoPermissionOnCreateErrorMessage =
        "You don’t have permission to create record for this object type. " +
        "Please contact system administrator to extend your permissions";

    private const string NoPermissionOnUpdateErrorMessage =
        "You don’t have permission to update record for this object type. " +
        "Please contact system administrator to extend your permissions";

    private readonly ICustomObjectController _objectController;
    private readonly ICustomFieldController _fieldController;
    private readonly ICustomInstanceController _instanceController;
    private readonly ICustomPermissionController _permissionController;
    private readonly IJsEnvironmentBuilder _jsEnvironmentBuilder;
    private readonly IGeoJsonController _geoJsonController;

    /// <summary>
    /// UI-facing callback target. It is null until SetContract runs, and every call on it uses ?.,
    /// so operations run without reporting anything before then.
    /// </summary>
    private IGeoJsonBusinessLogicContract? _contract;

    private readonly IAssociateOperation _associateOperation;
    private readonly IRemoveAssociationOperation _removeAssociationOperation;
    private readonly IRemoveFromMapOperation _removeFromMapOperation;
    private readonly IMoveOperation _moveOperation;
    private readonly ILineBreakOperation _lineBreakOperation;
    private readonly IMergeOperation _mergeOperation;
    private readonly IL10NProvider _l10NProvider;

    /// <summary>
    /// Set by TryRunOperation and usually cleared in a finally block. Move is the exception: the
    /// flag stays set until the move operation raises OnError or OnSuccess.
    /// </summary>
    private bool _isOperationRunning;

    /// <summary>
    /// Top-level selected element. For a line, SelectLine stores the outermost ancestor rather than
    /// the clicked element.
    /// </summary>
    private GeoJsonElement? _selectedGeoJsonElement;
    /// <summary>
    /// Point or line feature chosen by BuildActionsForSelected. When set, GetSelectedFeature
    /// prefers it over _selectedGeoJsonElement, and the associate and remove paths prefer it when
    /// it is a Point. Select and BuildActionsForSelected reset it.
    /// </summary>
    private Feature? _selectedSubFeature;

    /// <summary>
    /// True while a break waits for its break point to be associated. The associate success handler
    /// then re-runs BreakSelectedLine with _breakCoordinates, and an associate error or cancel
    /// drops the pending break.
    /// </summary>
    private bool _breakInProcess;
    private Coordinates _breakCoordinates;

    public GeoJsonBusinessLogicStandard(
        ICustomObjectController objectController,
        ICustomFieldController fieldController,
        ICustomInstanceController instanceController,
        ICustomPermissionController permissionController,
        IJsEnvironmentBuilder jsEnvironmentBuilder,
        IGeoJsonController geoJsonController,
        IAssociateOperation associateOperation,
        IRemoveAssociationOperation removeAssociationOperation,
        IRemoveFromMapOperation removeFromMapOperation,
        IMoveOperation moveOperation,
        ILineBreakOperation lineBreakOperation,
        IMergeOperation mergeOperation,
        IL10NProvider l10NProvider)
    {
        _objectController = objectController;
        _fieldController = fieldController;
        _instanceController = instanceController;
        _permissionController = permissionController;
        _jsEnvironmentBuilder = jsEnvironmentBuilder;
        _geoJsonController = geoJsonController;

        _associateOperation = associateOperation;
        _removeAssociationOperation = removeAssociationOperation;
        _removeFromMapOperation = removeFromMapOperation;
        _moveOperation = moveOperation;
        _lineBreakOperation = lineBreakOperation;
        _mergeOperation = mergeOperation;
        _l10NProvider = l10NProvider;

        // Starts as an empty list, so GetSelectedFeature sees a count of zero before LoadGeoJson
        // instead of a null list.
        FeatureCollections = new List<FeatureCollection>();
    }

    /// <summary>
    /// Record and field that own the map, set by LoadGeoJson. Permission checks, the field's
    /// GeoJsonType lookup and mismatched-geometry quick association all read them.
    /// </summary>
    private int ParentCoId { get; set; }

    private int ParentCiId { get; set; }

    private int ParentFieldId { get; set; }

    public int GeoJsonId { get; private set; }

    public IList<FeatureCollection> FeatureCollections { get; private set; }

    /// <summary>
    /// Replaces the contract, clears both selection fields, then subscribes to every operation's
    /// events. The subscriptions are added with += and are not removed here.
    /// </summary>
    public void SetContract(IGeoJsonBusinessLogicContract contract)
    {
        _contract = contract;
        _selectedGeoJsonElement = null;
        _selectedSubFeature = null;

        AttachAssociationOperationEvents();
        AttachRemoveAssociationOperationEvents();
        AttachRemoveFromMapOperationEvents();
        AttachMoveOperationEvents();
        AttachBreakOperationEvents();
        AttachMergeOperationEvents();
    }

    /// <summary>
    /// Reads the local copy first, then syncs. Only an Updated status triggers a second read, so
    /// NotModified keeps the first read. The sync result is returned unchanged so the caller can
    /// inspect it.
    /// </summary>
    public ResourceOperationResult LoadGeoJson(int geoJsonId,
        int parentCoId,
        int parentCiId,
        int parentFieldId)
    {
        // Read before syncing, so the map has data even when the sync fails.
        FeatureCollections = _geoJsonController.GetGeoJson(geoJsonId);
        GeoJsonId = geoJsonId;

        ParentCoId = parentCoId;
        ParentCiId = parentCiId;
        ParentFieldId = parentFieldId;

        // Stores the parent ids before syncing, because the error path and later actions read
        // them.
        var syncResult = _geoJsonController.SyncGeoJson(geoJsonId);
        if (syncResult.Status == Statuses.ResourceAccess.Updated)
        {
            FeatureCollections = _geoJsonController.GetGeoJson(geoJsonId);
        }

        // A failed sync is reported; the local copy stays loaded. ErrorMessage may be null, hence
        // the fallback text.
        if (syncResult.Status != Statuses.ResourceAccess.NotModified && syncResult.Status != Statuses.ResourceAccess.Updated)
        {
            _contract?.ShowError(syncResult.ErrorMessage ?? "Unknown error");
        }

        return syncResult;
    }

    /// <summary>
    /// Lines go through SelectLine, which returns the top ancestor and all of its descendants for
    /// highlighting; any other element is selected alone. The sub-feature is cleared first, so an
    /// earlier context-menu choice cannot override the new selection.
    /// </summary>
    public IList<GeoJsonElement>? Select(GeoJsonElement geoJsonElement)
    {
        _selectedSubFeature = null;
        if (geoJsonElement is GeoJsonPolyline)
        {
            return SelectLine(geoJsonElement);
        }

        _selectedGeoJsonElement = geoJsonElement;
        return new List<GeoJsonElement>
        {
            geoJsonElement
        };
    }

    /// <summary>
    /// Runs under the single-operation flag, which is released as soon as Associate returns.
    /// Results, conflicts and cancellation arrive through the events wired in
    /// AttachAssociationOperationEvents; this method only reports exceptions thrown synchronously.
    /// </summary>
    public void AssociateSelectedWith(AssociatableRecord record)
    {
        if (!TryRunOperation())
        {
            var errorMsg = "Associate cancelled. Another operation already running.";
            Logger.Error(errorMsg);
            _contract?.AssociationFailed(errorMsg);
            return;
        }

        try
        {
            // A Point sub-feature (a vertex picked on a line) takes priority; otherwise the
            // feature of the selected top-level element is used.
            var geoJsonFeature = _selectedSubFeature?.Geometry is Point
                ? _selectedSubFeature
                : FeatureCollectionsHelper.FindElementFeature(FeatureCollections, _selectedGeoJsonElement);

            _associateOperation.Associate(
                GeoJsonId,
                FeatureCollections,
                geoJsonFeature,
                record,
                new ParentRecord
                {
                    CoId = ParentCoId,
                    CiId = ParentCiId
                });
        }
        catch (Exception exc)
        {
            // The selection indices and record id locate the failing feature in logs. The
            // selection may be null, hence the ?. operators.
            var errorMsg = "Error occured during associate " +
                           $"geoJsonElement.CollectionId = {_selectedGeoJsonElement?.CollectionId}, " +
                           $"geoJsonElement.Index = {_selectedGeoJsonElement?.Index} " +
                           $"with recordId = {record.AssociatedCiId}.";
            Logger.Error($"{errorMsg} {exc.Message} {exc.StackTrace}", exc);
            _contract?.AssociationFailed(errorMsg);
        }
        finally
        {
            _isOperationRunning = false;
        }
    }

    /// <summary>
    /// Follows the AssociateSelectedWith pattern. The confirmation request, cancel and success come
    /// back through the events wired in AttachRemoveAssociationOperationEvents.
    /// </summary>
    public void RemoveAssociationForSelected()
    {
        if (!TryRunOperation())
        {
            var errorMsg = "RemoveAssociation cancelled. Another operation already running.";
            Logger.Error(errorMsg);
            _contract?.RemoveAssociationFailed(errorMsg);
            return;
        }

        try
        {
            var geoJsonFeature = _selectedSubFeature?.Geometry is Point
                ? _selectedSubFeature
                : FeatureCollectionsHelper.FindElementFeature(FeatureCollections, _selectedGeoJsonElement);

            _removeAssociationOperation.RemoveAssociation(GeoJsonId, FeatureCollections, geoJsonFeature);
        }
        catch (Exception exc)
        {
            var errorMsg = "Error occured during remove association " +
                           $"geoJsonElement.CollectionId = {_selectedGeoJsonElement?.CollectionId}, " +
                           $"geoJsonElement.Index = {_selectedGeoJsonElement?.Index}.";
            Logger.Error($"{errorMsg} {exc.Message} {exc.StackTrace}", exc);
            _contract?.RemoveAssociationFailed(errorMsg);
        }
        finally
        {
            _isOperationRunning = false;
        }
    }

    /// <summary>
    /// Same feature choice as the associate path. The remove-from-map operation asks for
    /// confirmation through OnRequestConfirmation, and its success replaces FeatureCollections.
    /// </summary>
    public void RemoveSelectedFromMap()
    {
        if (!TryRunOperation())
        {
            var errorMsg = "Remove from map cancelled. Another operation already running.";
            Logger.Error(errorMsg);
            _contract?.RemoveFromMapFailed(errorMsg);
            return;
        }

        try
        {
            var geoJsonFeature = _selectedSubFeature?.Geometry is Point
                ? _selectedSubFeature
                : FeatureCollectionsHelper.FindElementFeature(FeatureCollections, _selectedGeoJsonElement);

            _removeFromMapOperation.Remove(GeoJsonId, FeatureCollections, geoJsonFeature);
        }
        catch (Exception exc)
        {
            var errorMsg = "Error occured during remove from map " +
                           $"geoJsonElement.CollectionId = {_selectedGeoJsonElement?.CollectionId}, " +
                           $"geoJsonElement.Index = {_selectedGeoJsonElement?.Index}.";
            Logger.Error($"{errorMsg} {exc.Message} {exc.StackTrace}", exc);
            _contract?.RemoveFromMapFailed(errorMsg);
        }
        finally
        {
            _isOperationRunning = false;
        }
    }

    /// <summary>
    /// Has no finally block. The flag stays set after Move returns and is cleared by the move
    /// operation's OnError or OnSuccess handler, or in the catch when Move throws.
    /// </summary>
    public void Move(IList<GeoJsonElement> geoJsonElements)
    {
        if (!TryRunOperation())
        {
            var errorMsg = "Move cancelled. Another operation already running.";
            Logger.Error(errorMsg);
            _contract?.MoveFailed(errorMsg);
            return;
        }

        try
        {
            _moveOperation.Move(GeoJsonId, FeatureCollections, geoJsonElements);
        }
        catch (Exception exc)
        {
            var errorMsg = "Error occured during move";
            Logger.Error($"{errorMsg} {exc.Message} {exc.StackTrace}", exc);
            _contract?.MoveFailed(errorMsg);
            _isOperationRunning = false;
        }
    }

    /// <summary>
    /// Clears any pending break first, so a replay from the associate success handler does not
    /// leave the break marked as waiting. When a Point sub-feature is selected, its own coordinates
    /// replace the passed ones, so the split happens exactly at that vertex.
    /// </summary>
    public void BreakSelectedLine(Coordinates coordinates)
    {
        _breakInProcess = false;
        if (!TryRunOperation())
        {
            var errorMsg = "Break cancelled. Another operation already running.";
            Logger.Error(errorMsg);
            _contract?.BreakFailed(errorMsg);
            return;
        }

        try
        {
            var subGeoJsonPoint = _selectedSubFeature?.Geometry as Point;
            var backwardCoordinates = subGeoJsonPoint != null
                ? new Coordinates(subGeoJsonPoint.Coordinates.Latitude, subGeoJsonPoint.Coordinates.Longitude)
                : coordinates;
            // GetLineFeatureForBreak decides which line to split when the selected vertex belongs
            // to one of several lines.
            _lineBreakOperation.Break(
                GeoJsonId,
                FeatureCollections,
                GetLineFeatureForBreak(),
                backwardCoordinates);
        }
        catch (Exception exc)
        {
            var errorMsg = "Error occured during break " +
                           $"geoJsonElement.CollectionId = {_selectedGeoJsonElement.CollectionId}, " +
                           $"geoJsonElement.Index = {_selectedGeoJsonElement.Index}.";
            Logger.Error($"{errorMsg} {exc.Message} {exc.StackTrace}", exc);
            _contract?.BreakFailed(errorMsg);
        }
        finally
        {
            _isOperationRunning = false;
        }
    }

    /// <summary>
    /// Merges the selected feature with the given element in the given direction. The private Merge
    /// below is the context-menu variant, which passes no target element.
    /// </summary>
    public void MergeSelectedWith(GeoJsonElement geoJsonElement, MergeWay mergeWay)
    {
        if (!TryRunOperation())
        {
            var errorMsg = "Merge cancelled. Another operation already running.";
            Logger.Error(errorMsg);
            _contract?.MergeFailed(errorMsg);
            return;
        }

        try
        {
            _mergeOperation.Merge(GeoJsonId, FeatureCollections, GetSelectedFeature(), geoJsonElement, mergeWay);
        }
        catch (Exception exc)
        {
            var errorMsg = $"Error occured during merge {mergeWay.GetDescription()}:";
            Logger.Error($"{errorMsg} {exc.Message} {exc.StackTrace}", exc);
            _contract?.MergeFailed(errorMsg);
        }
        finally
        {
            _isOperationRunning = false;
        }
    }

    /// <summary>
    /// Builds the context menu for a click. A given sub element is examined instead of the stored
    /// selection, and subPointIndex &gt;= 0 on a polyline means a vertex was clicked. The chosen
    /// feature is stored in _selectedSubFeature for the action the menu later triggers. On failure
    /// the collections and selection are logged and the exception is rethrown.
    /// </summary>
    public IList<GeoObjectActionInfo> BuildActionsForSelected(
        Coordinates coordinates,
        GeoJsonElement? subGeoJsonElement,
        int subPointIndex = -1)
    {
        try
        {
            Logger.Debug("BuildActionsForSelected started");
            _selectedSubFeature = null;

            // Looked up for every case but only used by the vertex branch.
            var parentFeature = FeatureCollectionsHelper.FindElementFeature(
                FeatureCollections,
                subGeoJsonElement ?? _selectedGeoJsonElement);

            Logger.Debug("BuildActionsForSelected invokes switch");

            switch (subGeoJsonElement ?? _selectedGeoJsonElement)
            {
                case GeoJsonPoint geoJsonPoint:
                    // The point's own feature becomes the sub-feature, so GetSelectedFeature
                    // returns it to the point menu builder.
                    _selectedSubFeature = FeatureCollectionsHelper.FindElementFeature(FeatureCollections, geoJsonPoint);
                    return CreateForGeoPoint(geoJsonPoint.Coordinates);
                case GeoJsonPolyline geoJsonPolyline when subPointIndex >= 0:
                    // Reuses the line's existing child point at that vertex index. If there is
                    // none, a temporary point feature is built from the line's coordinate at that
                    // index, with the line as its parent, so point actions can act on a vertex
                    // that has no feature yet.
                    _selectedSubFeature = FeatureCollectionsHelper.FindElementFeatureChild(
                                              FeatureCollections,
                                              parentFeature,
                                              subPointIndex)
                                          ?? FeatureHelper.CreateFeature(
                                              CreateGeoJsonElement(parentFeature, subPointIndex),
                                              parentFeature);

                    // Passes the click coordinates rather than the vertex's; CreateForGeoPoint
                    // compares them with the parent lines' end coordinates.
                    return CreateForGeoPoint(coordinates);
                case GeoJsonPolyline geoJsonPolyline:
                    _selectedSubFeature = FeatureCollectionsHelper.FindElementFeature(
                        FeatureCollections,
                        geoJsonPolyline);
                    return CreateForGeoPolyline(coordinates);
                // Elements that are neither points nor polylines get an empty menu.
                default:
                    return new List<GeoObjectActionInfo>();
            }
        }
        catch (Exception exc)
        {
            Logger.Error("BuildActionsForSelected throws: " + exc.Message + " " + exc.StackTrace, exc);

            // The whole collection set is written to the debug log so the failing lookup can be
            // reproduced.
            var featureCollections = JsonConvert.SerializeObject(FeatureCollections);
            Logger.Debug("FeatureCollections: " + featureCollections);
            Logger.Debug($"Selected geo json element: [{_selectedGeoJsonElement?.CollectionId}, {_selectedGeoJsonElement?.Index}]");
            Logger.Debug($"Sub geo json element: [{subGeoJsonElement?.CollectionId}, {subGeoJsonElement?.Index}]");
            Logger.Debug($"Sub point index: {subPointIndex}");

            throw;
        }
    }

    /// <summary>
    /// Prefills a new local instance of coId from the selected feature (coordinates for a point,
    /// Point A/B references for a line) and returns its Id. Returns -1 with operationError set when
    /// a line's end points do not match the field's link configuration.
    /// </summary>
    public int CreateAssociationForm(int coId,
        int fieldId,
        out OperationError operationError)
    {
        var customFieldValueHolders = GetFilledFields(coId, fieldId, GetSelectedFeature(), out operationError);
        if (operationError.IsError)
        {
            return -1;
        }

        var customInstance = _instanceController.CreateLocalInstance(coId);
        // Field values are set by CiId, while the returned value is the instance's Id, the same
        // value the association form callbacks receive.
        _instanceController.SetCustomFieldsValues(coId, customInstance.CiId, customFieldValueHolders);

        return customInstance.Id;
    }

    private void AttachAssociationOperationEvents()
    {
        // Asks the UI to confirm overriding an existing association. Both tuple items are passed
        // through unchanged.
        _associateOperation.OnAlreadyAssociatedError += (sender, args) =>
        {
            _contract?.ConfirmForceAssociate(args.Item1, args.Item2);
        };

        // An association that fails or is cancelled while a break waits on it drops the pending
        // break.
        _associateOperation.OnError += (sender, msg) =>
        {
            _breakInProcess = false;
            _contract?.AssociationFailed(msg);
        };
        _associateOperation.OnCancelled += (sender, args) =>
        {
            _breakInProcess = false;
            _contract?.AssociationCancelled();
        };
        // When this association was for a break point, the break is replayed at the stored
        // coordinates against the refreshed collections. The flag is cleared first so the replay
        // is not treated as still pending.
        _associateOperation.OnSuccess += (sender, result) =>
        {
            FeatureCollections = result;
            _contract?.Associated(result);
            if (_breakInProcess)
            {
                _breakInProcess = false;
                BreakSelectedLine(_breakCoordinates);
            }
        };
    }

    private void AttachRemoveAssociationOperationEvents()
    {
        _removeAssociationOperation.OnRequestConfirmation += (sender, args) =>
        {
            _contract?.ConfirmRemoveAssociation(args.Item1, args.Item2);
        };

        _removeAssociationOperation.OnError += (sender, msg) =>
        {
            _contract?.RemoveAssociationFailed(msg);
        };
        _removeAssociationOperation.OnCancelled += (sender, args) =>
        {
            _contract?.RemoveAssociationCancelled();
        };
        _removeAssociationOperation.OnSuccess += (sender, result) =>
        {
            // Each success handler adopts the operation's returned collections before notifying
            // the UI, so later lookups run on the edited data.
            FeatureCollections = result;
            _contract?.AssociationRemoved(result);
        };
    }

    private void AttachRemoveFromMapOperationEvents()
    {
        _removeFromMapOperation.OnRequestConfirmation += (sender, args) =>
        {
            _contract?.ConfirmRemoveFromMap(args.Item1, args.Item2);
        };

        _removeFromMapOperation.OnError += (sender, msg) =>
        {
            _contract?.RemoveFromMapFailed(msg);
        };
        _removeFromMapOperation.OnCancelled += (sender, args) =>
        {
            _contract?.RemoveFromMapCancelled();
        };
        _removeFromMapOperation.OnSuccess += (sender, result) =>
        {
            FeatureCollections = result;
            _contract?.RemovedFromMap(result);
        };
    }

    /// <summary>
    /// Both outcomes release the operation flag that Move left set.
    /// </summary>
    private void AttachMoveOperationEvents()
    {
        _moveOperation.OnError += (sender, msg) =>
        {
            _contract?.MoveFailed(msg);
            _isOperationRunning = false;
        };
        _moveOperation.OnSuccess += (sender, result) =>
        {
            FeatureCollections = result;
            _isOperationRunning = false;
            _contract?.Moved(result);
        };
    }

    private void AttachBreakOperationEvents()
    {
        _lineBreakOperation.OnError += (sender, msg) =>
        {
            _contract?.BreakFailed(msg);
        };
        _lineBreakOperation.OnSuccess += (sender, result) =>
        {
            FeatureCollections = result;
            _contract?.Broken(result);
        };
        // The break operation asks for the break point to be associated first. The break is marked
        // pending and resumed from the associate success handler.
        _lineBreakOperation.OnNeedAssociation += (sender, coords) =>
        {
            _breakInProcess = true;
            RequestAssociationForBreakPoint(coords);
        };
    }

    /// <summary>
    /// Opens the association form for the break point against the line that owns it. When the
    /// selection is a line, that line is used; when it is a vertex, the vertex's single parent line
    /// is used, and a vertex with several parents is refused. Other geometry types do nothing.
    /// </summary>
    private void RequestAssociationForBreakPoint(Coordinates breakCoords)
    {
        // Stored for the replay in the associate success handler.
        _breakCoordinates = breakCoords;
        var feature = GetSelectedFeature();
        switch (feature.Geometry)
        {
            case LineString:
                OpenAssociationFormForBreakPoint(breakCoords, feature);
                break;
            case Point:
                var ids = FeatureHelper.GetParentsDataId(feature);
                if (ids.Length != 1)
                {
                    _contract?.ShowError("Breakpoint has too many parents");
                    break;
                }

                var lineFeature = FeatureCollectionsHelper.FindElementFeature(FeatureCollections, ids.FirstOrDefault());
                OpenAssociationFormForBreakPoint(breakCoords, lineFeature);
                break;
        }
    }

    /// <summary>
    /// Checks that the line carries a coId and a GeoJSON field id. It then creates a local instance
    /// of the field's Point A object type, prefilled with the break point's latitude and longitude,
    /// and asks the UI to open it.
    /// </summary>
    private void OpenAssociationFormForBreakPoint(Coordinates breakCoords, Feature feature, Feature? pointFeature = null)
    {
        if (!FeatureHelper.TryGetCurrentCoId(feature, out var coId))
        {
            _contract?.ShowError("Line has no coId");
            return;
        }

        if (!FeatureHelper.TryGetCurrentFieldId(feature, out var fieldId))
        {
            _contract?.ShowError("Line has no fieldId");
            return;
        }

        if (_fieldController.GetModel().GetCustomFieldBy(coId, fieldId) is not ICustomFieldGeoJson customField)
        {
            _contract?.ShowError("Line has a wrong fieldId");
            return;
        }

        // The point is the line's existing child at the break coordinates, or a new temporary
        // point built from those coordinates with the line as parent.
        pointFeature ??= FeatureCollectionsHelper.FindElementFeatureChild(FeatureCollections, feature, breakCoords)
                         ?? FeatureHelper.CreateFeature(GeoJsonPointBy(breakCoords), feature);

        // In this method the break point is created as the Point A object type from the line
        // field's link configuration.
        var destinationCoId = customField.LinkPoints.PointACoId;

        var fieldValueHolders = pointFeature?.Geometry is Point point
            ? GetFilledFieldsForPoint(destinationCoId, point)
            : new List<CustomFieldValueHolder>();

        var customInstance = _instanceController.CreateLocalInstance(destinationCoId);
        _instanceController.SetCustomFieldsValues(destinationCoId, customInstance.CiId, fieldValueHolders);

        _contract?.OpenAssociationForm?.Invoke(destinationCoId, customInstance.Id, fieldId);
    }

    private void AttachMergeOperationEvents()
    {
        _mergeOperation.OnRequestConfirmation += (sender, args) =>
        {
            _contract?.ConfirmMerge(args.Item1, args.Item2);
        };

        _mergeOperation.OnError += (sender, msg) =>
        {
            _contract?.MergeFailed(msg);
        };
        _mergeOperation.OnCancelled += (sender, args) =>
        {
            _contract?.MergeCancelled();
        };
        _mergeOperation.OnSuccess += (sender, result) =>
        {
            FeatureCollections = result;
            _contract?.Merged(result);
        };
    }

    /// <summary>
    /// Synchronized locks the instance during the check-and-set, so two callers cannot both see
    /// false and start. Callers release the flag with a plain assignment.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private bool TryRunOperation()
    {
        if (_isOperationRunning)
        {
            return false;
        }

        _isOperationRunning = true;
        return true;
    }

    /// <summary>
    /// Builds the menu for a point. Show details appears only when the point is associated; without
    /// update permission on the parent record, or for a polygon field, nothing else is offered.
    /// Each parent line is classified by whether the clicked coordinates equal its first or last
    /// coordinate: end matches count toward associatedLinesCount, interior vertices toward
    /// lineCount.
    /// </summary>
    private IList<GeoObjectActionInfo> CreateForGeoPoint(Coordinates coordinates)
    {
        Logger.Debug("Create context menu for a point");

        var selectedFeature = GetSelectedFeature();
        var isAssociated = FeatureHelper.IsAssociated(selectedFeature);
        var parentIds = FeatureHelper.GetParentsDataId(selectedFeature);
        // Example: a vertex that ends line L1 and starts line L2 gives associatedLinesCount 2 and
        // lineCount 0, so Merge is offered but Break is not.
        var lineCount = 0;
        var associatedLinesCount = 0;
        var hasAssociatedLines = false;
        var actionTypes = new List<GeoObjectActionInfo>();
        if (isAssociated)
        {
            actionTypes.Add(new GeoObjectActionInfo
            {
                Title = "Show details",
                Type = GeoObjectActionType.Detail,
                Action = () => ExecuteContextMenuAction(GeoObjectActionType.Detail)
            });
        }

        if (!HasPermissionOnUpdate(ParentCoId))
        {
            return actionTypes;
        }

        if (Equals((_fieldController.GetModel().GetCustomFieldBy(ParentCoId, ParentFieldId) as ICustomFieldGeoJson)?.GeoJsonType,
            CustomFieldGeoJsonType.Polygon))
        {
            return actionTypes;
        }

        // A point with no parent ids is checked against the selected element instead, which is the
        // line when a vertex of it was clicked.
        if (parentIds.Length > 0)
        {
            foreach (var parentId in parentIds)
            {
                var pointParent = FeatureCollectionsHelper.FindElementFeature(FeatureCollections, parentId);
                if (!FeatureHelper.TryGetLineCoordinates(pointParent, out var lineCoordinates))
                {
                    continue;
                }

                // Any associated parent line sets hasAssociatedLines. That switches the titles to
                // segment wording and restricts removal.
                var isAssociated1 = FeatureHelper.IsAssociated(pointParent);
                hasAssociatedLines |= isAssociated1;

                if (FeatureHelper.IsPointsEquals(
                        lineCoordinates.FirstOrDefault(),
                        coordinates)
                    || FeatureHelper.IsPointsEquals(
                        lineCoordinates.LastOrDefault(),
                        coordinates))
                {
                    associatedLinesCount++;
                    continue;
                }

                lineCount++;
            }
        }
        else
        {
            var pointParent = FeatureCollectionsHelper.FindElementFeature(FeatureCollections, _selectedGeoJsonElement);
            if (FeatureHelper.TryGetLineCoordinates(pointParent, out var lineCoordinates))
            {
                var isAssociated1 = FeatureHelper.IsAssociated(pointParent);
                hasAssociatedLines |= isAssociated1;

                if (FeatureHelper.IsPointsEquals(
                        lineCoordinates.FirstOrDefault(),
                        coordinates)
                    || FeatureHelper.IsPointsEquals(
                        lineCoordinates.LastOrDefault(),
                        coordinates))
                {
                    associatedLinesCount++;
                }
                else
                {
                    lineCount++;
                }
            }

        }

        if (!isAssociated)
        {
            actionTypes.Add(new GeoObjectActionInfo
            {
                Title = "Add new",
                Type = GeoObjectActionType.AddNew,
                Action = () => ExecuteContextMenuAction(GeoObjectActionType.AddNew)
            });
        }

        actionTypes.Add(new GeoObjectActionInfo
        {
            Title = isAssociated ? "Re-associate" : "Associate",
            Type = isAssociated ? GeoObjectActionType.ReAssociate : GeoObjectActionType.Associate,
            Action = () => ExecuteContextMenuAction(isAssociated
                ? GeoObjectActionType.ReAssociate
                : GeoObjectActionType.Associate)
        });

        // End points of associated non-link lines (see IsEndPoint) keep their association. Other
        // associated points can lose it only when no associated line ends at them.
        if (isAssociated && !FeatureHelper.IsEndPoint(selectedFeature))
        {
            if (!hasAssociatedLines || associatedLinesCount == 0)
            {
                actionTypes.Add(new GeoObjectActionInfo
                {
                    Title = "Remove association",
                    Type = GeoObjectActionType.RemoveAssociation,
                    Action = () => ExecuteContextMenuAction(GeoObjectActionType.RemoveAssociation)
                });
            }
        }

        // Example: a point ending one associated line has hasAssociatedLines true and
        // associatedLinesCount 1, so neither removal action is offered.
        if (associatedLinesCount == 0 || !hasAssociatedLines)
        {
            actionTypes.Add(new GeoObjectActionInfo
            {
                Title = "Remove from map",
                Type = GeoObjectActionType.RemoveFromMap,
                Action = () => ExecuteContextMenuAction(GeoObjectActionType.RemoveFromMap)
            });
        }

        // Break is offered only when the point lies inside at least one line, not at its ends.
        if (lineCount > 0)
        {
            actionTypes.Add(new GeoObjectActionInfo
            {
                Title = hasAssociatedLines ? "Break segment" : "Break",
                Type = GeoObjectActionType.Break,
                Action = () => ExecuteContextMenuAction(GeoObjectActionType.Break, coordinates)
            });
        }

        // Merge needs two or more lines meeting end to end at this point.
        if (associatedLinesCount > 1)
        {
            actionTypes.Add(new GeoObjectActionInfo
            {
                Title = hasAssociatedLines ? "Merge segments" : "Merge",
                Type = GeoObjectActionType.Merge,
                Action = () => ExecuteContextMenuAction(GeoObjectActionType.Merge)
            });
        }

        return actionTypes;
    }

    /// <summary>
    /// Uses the same permission and polygon gating as the point builder. Once those checks pass,
    /// Break and Remove from map are offered for every line, while Remove association is offered
    /// only when the line is associated.
    /// </summary>
    private IList<GeoObjectActionInfo> CreateForGeoPolyline(Coordinates coordinates)
    {
        Logger.Debug("Create context menu for a line");

        var actionTypes = new List<GeoObjectActionInfo>();
        var selectedFeature = GetSelectedFeature();

        var isAssociated = FeatureHelper.IsAssociated(selectedFeature);
        if (isAssociated)
        {
            actionTypes.Add(new GeoObjectActionInfo
            {
                Title = "Show details",
                Type = GeoObjectActionType.Detail,
                Action = () => ExecuteContextMenuAction(GeoObjectActionType.Detail)
            });
        }

        if (!HasPermissionOnUpdate(ParentCoId))
        {
            return actionTypes;
        }

        if (Equals((_fieldController.GetModel().GetCustomFieldBy(ParentCoId, ParentFieldId) as ICustomFieldGeoJson)?.GeoJsonType,
            CustomFieldGeoJsonType.Polygon))
        {
            return actionTypes;
        }

        if (!isAssociated)
        {
            actionTypes.Add(new GeoObjectActionInfo
            {
                Title = "Add new",
                Type = GeoObjectActionType.AddNew,
                Action = () => ExecuteContextMenuAction(GeoObjectActionType.AddNew)
            });
        }

        actionTypes.Add(new GeoObjectActionInfo
        {
            Title = isAssociated ? "Re-associate" : "Associate",
            Type = isAssociated ? GeoObjectActionType.ReAssociate : GeoObjectActionType.Associate,
            Action = () => ExecuteContextMenuAction(isAssociated
                ? GeoObjectActionType.ReAssociate
                : GeoObjectActionType.Associate)
        });

        if (isAssociated)
        {
            actionTypes.Add(new GeoObjectActionInfo
            {
                Title = "Remove association",
                Type = GeoObjectActionType.RemoveAssociation,
                Action = () => ExecuteContextMenuAction(GeoObjectActionType.RemoveAssociation)
            });
        }

        actionTypes.Add(new GeoObjectActionInfo
        {
            Title = isAssociated ? "Break segment" : "Break",
            Type = GeoObjectActionType.Break,
            Action = () => ExecuteContextMenuAction(GeoObjectActionType.Break, coordinates)
        });

        actionTypes.Add(new GeoObjectActionInfo
        {
            Title = "Remove from map",
            Type = GeoObjectActionType.RemoveFromMap,
            Action = () => ExecuteContextMenuAction(GeoObjectActionType.RemoveFromMap)
        });

        return actionTypes;
    }

    /// <summary>
    /// Maps a menu entry to its action; coordinates matter only for Break. AddNew, Associate and
    /// ReAssociate share one path and differ only in the addNew flag. Values not listed throw.
    /// </summary>
    private void ExecuteContextMenuAction(GeoObjectActionType type, Coordinates coordinates = default)
    {
        Logger.Debug("Execute context menu item: " + type.GetDescription());
        switch (type)
        {
            case GeoObjectActionType.AddNew:
            case GeoObjectActionType.Associate:
            case GeoObjectActionType.ReAssociate:
                AssociateExecution(Equals(type, GeoObjectActionType.AddNew));
                break;
            case GeoObjectActionType.RemoveAssociation:
                RemoveAssociationForSelected();
                break;
            case GeoObjectActionType.RemoveFromMap:
                RemoveSelectedFromMap();
                break;
            case GeoObjectActionType.Break:
                BreakSelectedLine(coordinates);
                break;
            case GeoObjectActionType.Detail:
                // Details open only for an associated feature that has both a coId and a current
                // id. The form's submit callback resyncs the map.
                var selectedFeature = GetSelectedFeature();
                if (!FeatureHelper.IsAssociated(selectedFeature)
                    || !FeatureHelper.TryGetCurrentCoId(selectedFeature, out var coId)
                    || !FeatureHelper.TryGetCurrentId(selectedFeature, out var ciId))
                {
                    break;
                }

                _contract?.OpenForm?.Invoke(coId, ciId, OnFormSubmitted);
                break;
            case GeoObjectActionType.Merge:
                Merge();
                break;
            case GeoObjectActionType.None:
            case GeoObjectActionType.AttributeEditor:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    /// <summary>
    /// Reloads and notifies the UI only when the sync changed data; other statuses are ignored
    /// here.
    /// </summary>
    private void OnFormSubmitted()
    {
        var result = _geoJsonController.SyncGeoJson(GeoJsonId);
        if (result.Status == Statuses.ResourceAccess.Updated)
        {
            FeatureCollections = _geoJsonController.GetGeoJson(GeoJsonId);
            _contract?.SyncedGeoJson();
        }
    }

    /// <summary>
    /// Chooses how to associate the selected feature from the map field's GeoJsonType and the
    /// feature's geometry. When the geometry matches the field, or the field is a Table, an
    /// associated link line or end point reuses its current object type through quick association.
    /// Failing that, a default object type configured on the field is tried, and then the object
    /// type picker opens for the geometry. Mismatched geometry (a vertex on a Line field, a line on
    /// a Point field) quick-associates with the parent record's type.
    /// </summary>
    private void AssociateExecution(bool addNew)
    {
        var customField = _fieldController.GetModel().GetCustomFieldBy(ParentCoId, ParentFieldId)
            as ICustomFieldGeoJson;
        var geoJsonFeature = _selectedSubFeature?.Geometry is Point
            ? _selectedSubFeature
            : FeatureCollectionsHelper.FindElementFeature(FeatureCollections, _selectedGeoJsonElement);

        var geoJsonType = customField?.GeoJsonType;
        // No field, or a field that is not a GeoJSON field, means there is nothing to do.
        if (geoJsonType == null)
            return;

        switch (geoJsonType)
        {
            case CustomFieldGeoJsonType.None:
            case CustomFieldGeoJsonType.Polygon:
                break;
            case CustomFieldGeoJsonType.Table:
            case CustomFieldGeoJsonType.Line when geoJsonFeature?.Geometry is LineString:
            case CustomFieldGeoJsonType.Point when geoJsonFeature?.Geometry is Point:
            {
                if (FeatureHelper.IsAssociated(geoJsonFeature)
                    && (IsLink(geoJsonFeature) || IsEndPoint(geoJsonFeature))
                    && FeatureHelper.TryGetCurrentCoId(geoJsonFeature, out var coId)
                    && FeatureHelper.TryGetCurrentFieldId(geoJsonFeature, out var fieldId))
                {
                    InvokeQuickAssociation(addNew, coId, fieldId, geoJsonFeature);

                    break;
                }

                if (TryOpenDefaultObjectType(addNew, customField, geoJsonFeature))
                {
                    break;
                }

                // Object type looked up by alias. When it is missing locally, the picker is
                // skipped.
                var objectTypeGeoJson = _objectController.GetCustomObjectBy("geo_json_object_types");
                if (objectTypeGeoJson == null)
                {
                    break;
                }

                _contract?.OpenAssociation?.Invoke(objectTypeGeoJson.Id, GetSelectedObjectType(geoJsonFeature), addNew);

                break;
            }
            case CustomFieldGeoJsonType.Line when geoJsonFeature?.Geometry is Point:
            case CustomFieldGeoJsonType.Point when geoJsonFeature?.Geometry is LineString:
            {
                InvokeQuickAssociation(addNew, ParentCoId, ParentFieldId, geoJsonFeature);

                break;
            }
            // Reached for a Line or Point field when the feature is null or its geometry is
            // neither Point nor LineString, and for any field type not listed.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Checks create permission for add-new and update permission otherwise, and reports the
    /// matching message on refusal. Add-new opens a prefilled new-record form; otherwise the UI
    /// opens quick association.
    /// </summary>
    private void InvokeQuickAssociation(bool addNew, int coId, int fieldId, Feature feature)
    {
        // && binds tighter than ||, so this reads (addNew and no create right) or (not addNew and
        // no update right).
        if (addNew && !HasPermissionOnCreate(coId) ||
            !addNew && !HasPermissionOnUpdate(coId))
        {
            _contract?.ShowError(addNew ? NoPermissionOnCreateErrorMessage : NoPermissionOnUpdateErrorMessage);
            return;
        }

        if (addNew)
        {
            TryOpenAssociationForm(coId, fieldId, feature);
            return;
        }

        _contract?.OpenQuickAssociation?.Invoke(coId, fieldId);
    }

    private bool HasPermissionOnCreate(int coId)
    {
        return HasPermission(PermissionNames.Create, coId);
    }

    private bool HasPermissionOnUpdate(int coId)
    {
        return HasPermission(PermissionNames.Update, coId);
    }

    /// <summary>
    /// Loads the permission entries for the object type, syncing once if none are cached. No entry
    /// for the action counts as allowed; otherwise the entry's rule decides through
    /// CalculateScript.
    /// </summary>
    private bool HasPermission(PermissionNames permissionName, int coId)
    {
        var permissions = _permissionController.GetEntriesBy(coId);
        if (permissions.Count == 0)
        {
            _permissionController.SyncForCoBySync(coId, 0);
            permissions = _permissionController.GetEntriesBy(coId);
        }

        // Matches the entry whose Action text equals the permission name's description.
        var permission = permissions?.FirstOrDefault(x => x.Action.Equals(permissionName.GetDescription()));
        return permission is null || CalculateScript(coId, permission.Rule);
    }

    /// <summary>
    /// Literal true and false rules, compared case-insensitively, are answered without a script
    /// engine. Any other rule runs as a script in an environment configured for this object type,
    /// which is disposed after that one evaluation.
    /// </summary>
    private bool CalculateScript(int coId, string script)
    {
        switch (script.ToLower())
        {
            case "true":
            case "":
                return true;
            case "false":
                return false;
            default:
                var jsHelper = _jsEnvironmentBuilder.Build(_jsEnvironmentBuilder
                    .GetEmptyConfiguration()
                    .SetCustomObjectId(coId)
                    .SetUiType("drawing tool"));

                var result = jsHelper.CalculateFunction(script);

                jsHelper.Dispose();

                return result;
        }
    }

    /// <summary>
    /// Uses the field's default object type for points or links when one with a positive CoId is
    /// configured. Returns true once quick association has been invoked, even if permission is then
    /// refused, so the caller stops there.
    /// </summary>
    private bool TryOpenDefaultObjectType(bool addNew, ICustomFieldGeoJson? field, Feature feature)
    {
        switch (feature?.Geometry)
        {
            case Point:
                if (field?.DefaultObjectTypePoints != null && field.DefaultObjectTypePoints.CoId > 0)
                {
                    InvokeQuickAssociation(addNew, field.DefaultObjectTypePoints.CoId,
                        GetDefaultAssociatedField(field.DefaultObjectTypePoints.CoId), feature);

                    return true;
                }

                break;
            case LineString:
                if (field?.DefaultObjectTypeLinks != null && field.DefaultObjectTypeLinks.CoId > 0)
                {
                    InvokeQuickAssociation(addNew, field.DefaultObjectTypeLinks.CoId,
                        GetDefaultAssociatedField(field.DefaultObjectTypeLinks.CoId), feature);

                    return true;
                }

                break;
        }

        return false;
    }

    /// <summary>
    /// Finds the map field id for coId by scanning local instances of the alias-looked-up object
    /// type. The first instance whose model_id parameter equals coId supplies its field_id. Each
    /// parameter is read from its Value converted with ToNumeric, or from the default value's Id
    /// when Value is null or empty.
    /// </summary>
    private int GetDefaultAssociatedField(int coId)
    {
        var objectTypeGeoJson = _objectController.GetCustomObjectBy("geo_json_object_types");
        if (objectTypeGeoJson == null)
        {
            return -1;
        }

        if (GetFieldSafe(objectTypeGeoJson.Id, "model_id") is
            not ICustomFieldReference modelIdField)
        {
            Logger.Error("No field 'model_id'");
            return -1;
        }

        if (GetFieldSafe(objectTypeGeoJson.Id, "field_id") is not ICustomFieldReference fieldIdField)
        {
            Logger.Error("No field 'field_id'");
            return -1;
        }

        // Returns -1 when the object type, either field, or a matching instance is missing.
        foreach (var customInstance in _instanceController.GetModel().GetLocalInstancesBy(objectTypeGeoJson.Id))
        {
            var customDynamicParam = customInstance.DynamicParams.FirstOrDefault(x => x.Id == modelIdField.Id);
            if (customDynamicParam == null)
            {
                continue;
            }

            var modelId = string.IsNullOrEmpty(customDynamicParam.Value)
                ? customDynamicParam.DefaultValue?.Id ?? -1
                : customDynamicParam.Value.ToNumeric();

            if (modelId != coId)
            {
                continue;
            }

            customDynamicParam =
                customInstance.DynamicParams.FirstOrDefault(x => x.Id == fieldIdField.Id);
            if (customDynamicParam == null)
            {
                Logger.Error($"No dyn param with id '{fieldIdField.Id}'");
                return -1;
            }

            return string.IsNullOrEmpty(customDynamicParam.Value)
                ? customDynamicParam.DefaultValue?.Id ?? -1
                : customDynamicParam.Value.ToNumeric();
        }

        return -1;
    }

    /// <summary>
    /// Looks a field up by alias and syncs the object type's fields once on a miss. Exceptions are
    /// logged and returned as null.
    /// </summary>
    private ICustomField? GetFieldSafe(int coId, string alias)
    {
        try
        {
            var field = _fieldController.GetModel().GetCustomFieldBy(coId, alias);
            if (field != null)
            {
                return field;
            }

            _fieldController.SyncFieldsForSync(coId);
            return _fieldController.GetModel().GetCustomFieldBy(coId, alias);
        }
        catch (Exception exc)
        {
            Logger.Error("GetFieldSafe throw " + exc.Message + " " + exc.StackTrace, exc);
            return null;
        }
    }

    private static bool IsLink(Feature feature)
    {
        return feature.Geometry is LineString && FeatureHelper.IsLink(feature);
    }

    /// <summary>
    /// A point counts as an end point when one of its parents is an associated, non-link line whose
    /// first or last coordinate equals the point's coordinates.
    /// </summary>
    private bool IsEndPoint(Feature feature)
    {
        if (feature.Geometry is not Point)
        {
            return false;
        }

        if (!FeatureHelper.TryGetPointCoordinates(feature, out var associatedPointCoordinates))
        {
            return false;
        }

        var linksPointsParentsDataId = FeatureHelper.GetParentsDataId(feature);
        if (linksPointsParentsDataId.Length == 0)
        {
            return false;
        }

        foreach (var dataId in linksPointsParentsDataId)
        {
            var parentFeature = FeatureCollectionsHelper.FindElementFeature(FeatureCollections, dataId);
            if (parentFeature.Geometry is LineString
                && FeatureHelper.IsAssociated(parentFeature)
                && !FeatureHelper.IsLink(parentFeature)
                && FeatureHelper.TryGetLineCoordinates(parentFeature, out var lineCoordinates))
            {
                if (FeatureHelper.IsPointsEquals(lineCoordinates.FirstOrDefault(),
                        associatedPointCoordinates) ||
                    FeatureHelper.IsPointsEquals(lineCoordinates.LastOrDefault(),
                        associatedPointCoordinates))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A line end-point mismatch reported by GetFilledFields stops here with a message, before any
    /// instance is created.
    /// </summary>
    private void TryOpenAssociationForm(int coId, int fieldId, Feature feature)
    {
        var fieldValueHolders = GetFilledFields(coId, fieldId, feature, out var result);
        if (result.IsError)
        {
            _contract?.ShowError(result.Message);
            return;
        }

        var customInstance = _instanceController.CreateLocalInstance(coId);
        _instanceController.SetCustomFieldsValues(coId, customInstance.CiId, fieldValueHolders);

        _contract?.OpenAssociationForm?.Invoke(coId, customInstance.Id, fieldId);
    }

    /// <summary>
    /// Points get their coordinates and lines get their end-point references. Anything else,
    /// including a null feature, yields no values and no error.
    /// </summary>
    private IList<CustomFieldValueHolder> GetFilledFields(
        int coId,
        int fieldId,
        Feature feature,
        out OperationError operationError)
    {
        switch (feature?.Geometry)
        {
            case Point point:
                operationError = default;
                return GetFilledFieldsForPoint(coId, point);
            case LineString:
                return GetFilledFieldsForLine(coId, fieldId, feature, out operationError);
            default:
                operationError = default;
                return new List<CustomFieldValueHolder>();
        }
    }

    /// <summary>
    /// Fills only the fields that exist on coId. Latitude and longitude use the same text for the
    /// stored and the visible value.
    /// </summary>
    private IList<CustomFieldValueHolder> GetFilledFieldsForPoint(int coId, Point point)
    {
        var fieldValueHolders = new List<CustomFieldValueHolder>();

        var customField = _fieldController.GetModel().GetCustomFieldBy(coId, "sys_position_lat");
        if (customField != null)
        {
            fieldValueHolders.Add(new CustomFieldValueHolder
            {
                DynParamId = customField.Id,
                FieldType = customField.FieldType,
                FieldValue = point.Coordinates.Latitude.ToDoubleString(),
                FieldVisibleValue = point.Coordinates.Latitude.ToDoubleString()
            });
        }

        customField = _fieldController.GetModel().GetCustomFieldBy(coId, "sys_position_long");
        if (customField != null)
        {
            fieldValueHolders.Add(new CustomFieldValueHolder
            {
                DynParamId = customField.Id,
                FieldType = customField.FieldType,
                FieldValue = point.Coordinates.Longitude.ToDoubleString(),
                FieldVisibleValue = point.Coordinates.Longitude.ToDoubleString()
            });
        }

        return fieldValueHolders;
    }

    /// <summary>
    /// Walks the line's child point features and matches each one to the line's first coordinate
    /// (Point A) or last coordinate (Point B). An end point whose object type differs from the
    /// field's LinkPoints setting records an error instead of a value. A matching end point fills
    /// the point_a or point_b reference with its id and a display text; interior points are
    /// ignored.
    /// </summary>
    private IList<CustomFieldValueHolder> GetFilledFieldsForLine(int coId, int fieldId,
                                                                 Feature feature,
                                                                 out OperationError operationError)
    {
        operationError = default;
        var dataIds = FeatureHelper.GetDataChildren(feature);
        if (dataIds.Length == 0)
        {
            return new List<CustomFieldValueHolder>();
        }

        if (_fieldController.GetModel().GetCustomFieldBy(coId, fieldId) is not ICustomFieldGeoJson customField)
        {
            return new List<CustomFieldValueHolder>();
        }

        var pointFeatures = FeatureCollectionsHelper.FindElementFeatures(FeatureCollections, dataIds);
        if (pointFeatures.Count == 0)
        {
            return new List<CustomFieldValueHolder>();
        }

        var fieldValueHolders = new List<CustomFieldValueHolder>();
        var lineCoordinates = FeatureHelper.GetLineCoordinates(feature);
        foreach (var pointFeature in pointFeatures)
        {
            var pointCoords = (pointFeature.Geometry as Point)?.Coordinates;
            if (FeatureHelper.IsPointsEquals(lineCoordinates.FirstOrDefault(), pointCoords) &&
                FeatureHelper.TryGetCurrentId(pointFeature, out var firstPointId)
                && FeatureHelper.TryGetCurrentCoId(pointFeature, out var pointACoId))
            {
                if (customField.LinkPoints != null && customField.LinkPoints.PointACoId != pointACoId)
                {
                    // Example: if the Point B check already failed, IsError is true here, so the
                    // combined both-ends message replaces it.
                    var errorMessage = operationError.IsError
                        ? WrongAssociationForEndPoints
                        : WrongAssociationForPointA;
                    operationError = new OperationError
                    {
                        Message = errorMessage,
                        IsError = true
                    };
                    continue;
                }

                if (_fieldController.GetModel().GetCustomFieldBy(coId, "point_a") is ICustomFieldReference field)
                {
                    fieldValueHolders.Add(new CustomFieldValueHolder
                    {
                        DynParamId = field.Id,
                        FieldType = field.FieldType,
                        FieldValue = $"{firstPointId}",
                        FieldVisibleValue = RefVisualValueInDisplayFormat(
                            _instanceController.GetInstanceBy(pointACoId, firstPointId),
                            field.DisplayFormat, $"{firstPointId}")
                    });
                }

                continue;
            }

            if (FeatureHelper.IsPointsEquals(lineCoordinates.LastOrDefault(), pointCoords) &&
                FeatureHelper.TryGetCurrentId(pointFeature, out var lastPointId)
                && FeatureHelper.TryGetCurrentCoId(pointFeature, out var pointBCoId))
            {
                if (customField.LinkPoints != null && customField.LinkPoints.PointBCoId != pointBCoId)
                {
                    var errorMessage = operationError.IsError
                        ? WrongAssociationForEndPoints
                        : WrongAssociationForPointB;
                    operationError = new OperationError
                    {
                        Message = errorMessage,
                        IsError = true
                    };
                    continue;
                }

                if (_fieldController.GetModel().GetCustomFieldBy(coId, "point_b") is ICustomFieldReference field)
                {
                    fieldValueHolders.Add(new CustomFieldValueHolder
                    {
                        DynParamId = field.Id,
                        FieldType = field.FieldType,
                        FieldValue = $"{lastPointId}",
                        FieldVisibleValue = RefVisualValueInDisplayFormat(
                            _instanceController.GetInstanceBy(pointBCoId, lastPointId),
                            field.DisplayFormat, $"{lastPointId}")
                    });
                }
            }
        }

        return fieldValueHolders;
    }

    /// <summary>
    /// Falls back to the raw id text when formatting the referenced instance yields a zero-length
    /// result.
    /// </summary>
    private string RefVisualValueInDisplayFormat(CustomInstance instance, string displayFormat, string visualValue)
    {
        var newVisualValue = CustomFieldsHelper.RefVisualValueInDisplayFormat(
            _fieldController.GetCustomFields(instance.CoId), instance, displayFormat, _l10NProvider);

        if (newVisualValue.Length > 0)
        {
            visualValue = newVisualValue;
        }

        return visualValue;
    }

    /// <summary>
    /// Anything that is not a Point, including a null feature, is treated as a line.
    /// </summary>
    private GeoJSONObjectType GetSelectedObjectType(Feature feature)
    {
        return feature?.Geometry is Point ? GeoJSONObjectType.Point : GeoJSONObjectType.LineString;
    }

    /// <summary>
    /// Returns null when the feature has no line coordinates or the index is past the last
    /// coordinate.
    /// </summary>
    private GeoJsonElement? CreateGeoJsonElement(Feature lineFeature, int index)
    {
        if (!FeatureHelper.TryGetLineCoordinates(lineFeature,
            out var lineCoordinates) || lineCoordinates.Count <= index)
        {
            return null;
        }

        var coordinates = new Coordinates(lineCoordinates.ElementAt(index).Latitude,
            lineCoordinates.ElementAt(index).Longitude);
        return GeoJsonPointBy(coordinates);
    }

    /// <summary>
    /// Uses -1 for CollectionId and Index because this point is built from coordinates rather than
    /// taken from a collection.
    /// </summary>
    private static GeoJsonPoint GeoJsonPointBy(Coordinates coordinates)
    {
        return new GeoJsonPoint
        {
            CollectionId = -1,
            Index = -1,
            Coordinates = coordinates
        };
    }

    /// <summary>
    /// Returns null when there are no collections; otherwise the sub-feature takes priority over
    /// the selected element.
    /// </summary>
    private Feature? GetSelectedFeature()
    {
        if (FeatureCollections.Count == 0)
        {
            Logger.Error("FeatureCollections is empty");
            return null;
        }

        return _selectedSubFeature ?? FeatureCollectionsHelper.FindElementFeature(FeatureCollections, _selectedGeoJsonElement);
    }

    /// <summary>
    /// Climbs parent links to the outermost ancestor, keeping the last element found, then selects
    /// it and adds every descendant recursively. Example: clicking segment S whose parent is line L
    /// selects L, S and S's siblings under L.
    /// </summary>
    private IList<GeoJsonElement> SelectLine(GeoJsonElement geoJsonElement)
    {
        var toSelect = new List<GeoJsonElement>();
        var feature = FeatureCollectionsHelper.FindElementFeature(FeatureCollections, geoJsonElement);
        while (feature != null && FeatureHelper.TryGetParentDataId(feature, out var parentId))
        {
            feature = FeatureCollectionsHelper.FindElementFeature(FeatureCollections, parentId);
            if (feature != null)
            {
                geoJsonElement = FeatureCollectionsHelper.FindGeoJsonElement(FeatureCollections, feature);
            }
        }

        _selectedGeoJsonElement = geoJsonElement;
        toSelect.Add(geoJsonElement);

        // If a parent id pointed to a missing feature, the loop left feature null, so the last
        // element found is looked up again.
        toSelect.AddRange(AddChildren(feature ?? FeatureCollectionsHelper.FindElementFeature(FeatureCollections, geoJsonElement)));

        return toSelect;
    }

    private IList<GeoJsonElement> AddChildren(Feature feature)
    {
        var toSelect = new List<GeoJsonElement>();
        // Children whose ids resolve to no feature are skipped; each found child brings its own
        // descendants depth-first.
        foreach (var childrenId in FeatureHelper.GetDataChildren(feature))
        {
            var childrenFeature = FeatureCollectionsHelper.FindElementFeature(FeatureCollections, childrenId);
            if (childrenFeature == null)
            {
                continue;
            }

            var geoJsonElement = FeatureCollectionsHelper.FindGeoJsonElement(FeatureCollections, childrenFeature);
            toSelect.Add(geoJsonElement);
            toSelect.AddRange(AddChildren(childrenFeature));
        }

        return toSelect;
    }

    /// <summary>
    /// Context-menu merge at the selected point, with no explicit target element.
    /// </summary>
    private void Merge()
    {
        if (!TryRunOperation())
        {
            var errorMsg = "Merge cancelled. Another operation already running.";
            Logger.Error(errorMsg);
            _contract?.MergeFailed(errorMsg);
            return;
        }

        try
        {
            _mergeOperation.Merge(GeoJsonId, FeatureCollections, GetSelectedFeature(), null);
        }
        catch (Exception exc)
        {
            var errorMsg = "Error occured during merge:";
            Logger.Error($"{errorMsg} {exc.Message} {exc.StackTrace}", exc);
            _contract?.MergeFailed(errorMsg);
        }
        finally
        {
            _isOperationRunning = false;
        }
    }

    /// <summary>
    /// Chooses the line to split. With no sub-feature, it uses the selected element's feature. When
    /// the sub-feature is a line, or the selected element is a point, it uses the sub-feature
    /// itself. Otherwise, for a vertex, it uses the parent line whose top ancestor is the selected
    /// element, falling back to the selected element's feature.
    /// </summary>
    private Feature? GetLineFeatureForBreak()
    {
        if (_selectedSubFeature == null)
        {
            return FeatureCollectionsHelper.FindElementFeature(FeatureCollections, _selectedGeoJsonElement);
        }

        if (_selectedSubFeature.Geometry is LineString || _selectedGeoJsonElement is GeoJsonPoint)
        {
            return _selectedSubFeature;
        }

        var parentIds = FeatureHelper.GetParentsDataId(_selectedSubFeature);
        if (parentIds.Length  == 0)
        {
            return FeatureCollectionsHelper.FindElementFeature(FeatureCollections, _selectedGeoJsonElement);
        }

        foreach (var parentId in parentIds)
        {
            var currentFeature = FeatureCollectionsHelper.FindElementFeature(FeatureCollections, parentId);
            GeoJsonElement? parentGeoJsonElement = null;
            // Climbs to the top ancestor, so a vertex on a nested segment can be compared with the
            // top-level selection.
            while (FeatureHelper.TryGetParentDataId(currentFeature, out var currentId))
            {
                currentFeature = FeatureCollectionsHelper.FindElementFeature(FeatureCollections, currentId);
                parentGeoJsonElement = FeatureCollectionsHelper.FindGeoJsonElement(FeatureCollections, currentFeature);
            }

            if (parentGeoJsonElement?.CollectionId == _selectedGeoJsonElement.CollectionId
                && parentGeoJsonElement.Index == _selectedGeoJsonElement.Index)
            {
                return FeatureCollectionsHelper.FindElementFeature(FeatureCollections, parentId);
            }
        }

        return FeatureCollectionsHelper.FindElementFeature(FeatureCollections, _selectedGeoJsonElement);
    }
}
