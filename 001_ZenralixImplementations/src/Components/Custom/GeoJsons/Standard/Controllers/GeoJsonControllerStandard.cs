/*
 * Wraps the geo_json server commands into blocking calls that each return a
 * ResourceOperationResult, and keeps the local geo-json model in step with the replies. Each
 * public command builds a fresh request from the injected request-params prototype and attaches a
 * body under the single "params" key. It then waits on the net manager's task and maps the reply
 * status through HandleResourceResponse or a command-specific handler. Fetched or created geo-json
 * text is deserialized into feature collections, numbered with fc_id and handed to the model.
 * LineBreak chains two requests: a bulk create whose reply fills the shared cid-to-id map, then an
 * add-parents call that reads that map, so the bulk create must succeed first.
 */
using GeoJson.Net.Feature;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.GeoJsons.Controllers;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.Beans;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Controllers.RequestParams;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models;
using Zenralix.Interfaces.Components.Custom.GeoJsons.Models.Beans;
using Zenralix.Interfaces.Components.Globals;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenralix.Implementations.Components.Custom.GeoJsons.Standard.Controllers;

/// <summary>
/// Every network method blocks the calling thread on Task.Wait until the reply arrives. A faulted
/// task rethrows as an AggregateException there instead of becoming an error result.
/// </summary>
public class GeoJsonControllerStandard : IGeoJsonController
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<GeoJsonControllerStandard>();
    /// <summary>
    /// Every command attaches its body object under this one key.
    /// </summary>
    private const string HttpParams                             = "params";
    private const string HttpCommandCreateGeoJson               = "custom_instances/geo_json/create";
    private const string HttpCommandGetGeoJson                  = "custom_instances/geo_json";
    private const string HttpCommandUpdateGeoJson               = "custom_instances/geo_json/update";
    private const string HttpCommandAssociateGeoJson            = "custom_instances/geo_json/associate";
    private const string HttpCommandDeleteGeoJson               = "custom_instances/geo_json/delete";
    private const string HttpCommandBulkCreate                  = "custom_instances/geo_json/bulk_create";
    private const string HttpCommandAddParents                  = "custom_instances/geo_json/add_parents";
    private const string HttpCommandRemoveFromParents           = "custom_instances/geo_json/remove_from_parents";
    private const string HttpCommandBreak                       = "custom_instances/geo_json/break";
    private const string HttpCommandMerge                       = "custom_instances/geo_json/merge";
    /// <summary>
    /// Used when the server sends no geo-json text, so a missing value is saved as an empty
    /// collection list instead of failing deserialization.
    /// </summary>
    private const string EmptyGeoJsonString                     = "[]";
    private const string FcIdKey                                = "fc_id";
    private const string DataIdKey                              = "data_id";
    private const string TypeKey                                = "type";
    private const string FeatureCollectionDrawingType           = "drawing";
    /// <summary>
    /// Marks "no id" throughout: a missing data_id, a failed create, and missing cid, custom object
    /// or record ids in bulk replies.
    /// </summary>
    private const int    DefaultId                              = -1;
    /// <summary>
    /// Client-side tags put on each bulk-create piece. The reply carries them back as Cid, which
    /// SaveRetrievedBulkPieces uses as the key into _cidIds and GetBulkPieceType uses to pick the
    /// element type.
    /// </summary>
    private const int    BreakPointPeaceCid                     = 263;
    private const int    FirstBrokenLineSegmentCid              = 264;
    private const int    SecondBrokenLineSegmentCid             = 265;
    private const int    NotDrawingElementCid                   = 267;

    private readonly INetManager                                                 _netManager;
    private readonly IRequestParamsData                                          _requestParamsData;
    private readonly IParserFactory                                              _requestParserBuilder;
    private readonly IGeoJsonsModel                                              _geoJsonsModel;
    /// <summary>
    /// Maps each cid to the id the server gave that piece in the latest bulk-create reply handled
    /// by HandleBulkCreateResponse. It is instance state, cleared and refilled on each such reply
    /// and read by LineBreak right after its own bulk create.
    /// </summary>
    private readonly IDictionary<int, int>                                       _cidIds;

    public GeoJsonControllerStandard(INetManager                netManager,
                                     IRequestParamsData         requestParamsData,
                                     IParserFactory             requestParserBuilder,
                                     IGeoJsonsModel             geoJsonsModel)
    {
        _netManager                     = netManager;
        _requestParamsData              = requestParamsData;
        _requestParserBuilder           = requestParserBuilder;
        _geoJsonsModel                  = geoJsonsModel;
        _cidIds                         = new Dictionary<int, int>();
    }

    /// <summary>
    /// Offline, the model creates the geo-json locally and the call reports success with the
    /// model's id. Online, the server creates it and HandleCreateGeoJsonResponse stores the
    /// returned content.
    /// </summary>
    public ResourceOperationResult CreateNewGeoJson(int customObjectId, int fieldId)
    {
        if (_netManager.IsOffline)
        {
            return CreateGeoJsonOffline();
        }

        IReply reply = RequestCreateNewGeoJson(customObjectId, fieldId);

        return HandleCreateGeoJsonResponse(reply);
    }

    public ResourceOperationResult SyncGeoJson(int id)
    {
        Logger.Trace($"SyncGeoJson: {HttpCommandGetGeoJson}, geo_json_id {id}");

        // Ids of zero or below are rejected before any request is sent, with -1 as the result id.
        if (id <= 0)
        {
            return new ResourceOperationResult(DefaultId, ResourceAccess.ERROR, "No geoJson id");
        }

        IRequestParamsData requestParamsData = _requestParamsData.Create();
        requestParamsData.HttpCommand = HttpCommandGetGeoJson;
        requestParamsData.Parser = _requestParserBuilder.Build();
        var body = new GetGeoJsonRequest
        {
            Id = id
        };
        requestParamsData.AddHttpParams(HttpParams, body);

        var netTask = _netManager.PerformRequestAsync(requestParamsData);
        netTask.Wait();

        netTask.Result.ResourceId = id;
        return HandleSyncResponse(id, netTask.Result);
    }

    public IList<FeatureCollection> GetGeoJson(int id)
    {
        // A missing geo-json yields a new empty list that is not stored in the model, so adding to
        // it changes nothing there.
        return _geoJsonsModel.GetGeoJson(id) ?? new List<FeatureCollection>();
    }

    public ResourceOperationResult SaveToRemote(FeatureCollection featureCollection)
    {
        Logger.Trace($"SaveGeoJson: {HttpCommandUpdateGeoJson}");

        IRequestParamsData requestParamsData = _requestParamsData.Create();
        requestParamsData.HttpCommand = HttpCommandUpdateGeoJson;
        requestParamsData.Parser = _requestParserBuilder.Build();
        // The whole collection is sent as Newtonsoft.Json text and addressed by its data_id
        // property, which is -1 when absent.
        var body = new UpdateGeoJsonRequest
        {
            DataId = GetDataId(featureCollection),
            GeoJson = JsonConvert.SerializeObject(featureCollection)
        };
        requestParamsData.AddHttpParams(HttpParams, body);

        var netTask = _netManager.PerformRequestAsync(requestParamsData);
        netTask.Wait();

        return HandleResourceResponse(netTask.Result);
    }

    public ResourceOperationResult SaveDrawingCollectionToRemote(IList<FeatureCollection> featureCollections)
    {
        Logger.Debug($"SaveGeoJson: {HttpCommandUpdateGeoJson}, " +
                     $"featureCollections count {featureCollections.Count}");

        // Picks the first collection typed "drawing" that either has no features or whose first
        // feature has no data_id; see IsDrawingType.
        FeatureCollection drawingFeatureCollection = featureCollections.FirstOrDefault(IsDrawingType);
        if (drawingFeatureCollection == null)
        {
            string message = $"SaveGeoJson cancelled. Drawing feature collection is missing.";
            Logger.Debug(message);
            return new ResourceOperationResult(0, ResourceAccess.ERROR, message);
        }

        int drawingFeatureDataId = GetDataId(drawingFeatureCollection);
        // A drawing collection that already has a data_id is updated directly. Only one still at
        // -1 needs a geo-json created on the server first.
        if (drawingFeatureDataId != DefaultId)
        {
            return SaveToRemote(drawingFeatureCollection);
        }

        // At this point the data id is -1, so the model is asked for info under -1. Its ParentCoId
        // and FieldId then drive the create request.
        GeoObjectInfo? objectInfo = _geoJsonsModel.GetInfo(drawingFeatureDataId);
        if (!objectInfo.HasValue)
        {
            string message = $"SaveGeoJson cancelled";
            Logger.Debug(message);
            return new ResourceOperationResult(0, ResourceAccess.ERROR, message);
        }

        IReply geoJsonCreationReply = RequestCreateNewGeoJson(objectInfo.Value.ParentCoId, objectInfo.Value.FieldId);
        int newGeoJsonId = GetNewGeoJsonId(geoJsonCreationReply);
        // The create failed. A non-OK status is mapped normally, while an OK reply without a
        // parsable id becomes a plain error with id -1.
        if (newGeoJsonId == DefaultId)
        {
            return geoJsonCreationReply.Status != NetOperation.OK
                ? HandleResourceResponse(geoJsonCreationReply)
                : new ResourceOperationResult(DefaultId, ResourceAccess.ERROR, "");
        }
        // The new id is written as data_id on the drawing collection, and the model re-keys its
        // local copy from -1 to that id. Only then is the collection, now carrying the id, sent as
        // an update. Example: the server creates 42, the drawing collection gets data_id 42, and
        // SaveToRemote posts DataId 42.
        SetGeoJsonId(featureCollections, newGeoJsonId);
        _geoJsonsModel.SyncLocalGeoJson(drawingFeatureDataId, newGeoJsonId, featureCollections);

        return SaveToRemote(drawingFeatureCollection);
    }

    public ResourceOperationResult CacheGeoJson(int geoJsonId, IList<FeatureCollection> featureCollections)
    {
        // Stores the collections in the model under the given id without any request and always
        // reports success.
        _geoJsonsModel.AddLocalGeoJson(geoJsonId, featureCollections);
        return new ResourceOperationResult(geoJsonId, ResourceAccess.SUCCESS, "");
    }

    public ResourceOperationResult Associate(IGeoElement geoElement, AssociatableRecord record, 
                                             ParentRecord? parent, bool force = false)
    {
        Logger.Trace($"Associate: {HttpCommandAssociateGeoJson}, geo_json_id {geoElement.GeoJsonId}");

        IRequestParamsData requestParamsData = _requestParamsData.Create();
        requestParamsData.HttpCommand = HttpCommandAssociateGeoJson;
        requestParamsData.Parser = _requestParserBuilder.Build();

        // A null parent is replaced by default(ParentRecord) before the body is built.
        var body = AssociateRequestFactory.Create(geoElement, record, parent ?? default, force);

        requestParamsData.AddHttpParams(HttpParams, body);

        var netTask = _netManager.PerformRequestAsync(requestParamsData);
        netTask.Wait();
        netTask.Result.ResourceId = geoElement.GeoJsonId;

        // On success the result id is the associate reply's Data.Id, or -1 if absent. Any other
        // status keeps reply.Id.
        return HandleResourceResponse(netTask.Result, GetAssociateDataId);
    }

    public ResourceOperationResult Remove(int dataId, IList<int> parentDataIds)
    {
        Logger.Trace($"Remove: {HttpCommandDeleteGeoJson}, dataId = {dataId}, parentDataIds = {parentDataIds}");

        IRequestParamsData requestParamsData = _requestParamsData.Create();
        requestParamsData.HttpCommand = HttpCommandDeleteGeoJson;
        requestParamsData.Parser = _requestParserBuilder.Build();

        var body = new DeleteGeoJsonRequest
        {
            DataId = dataId,
            ParentDataIds = parentDataIds.ToArray()
        };

        requestParamsData.AddHttpParams(HttpParams, body);

        var netTask = _netManager.PerformRequestAsync(requestParamsData);
        netTask.Wait();
        netTask.Result.ResourceId = dataId;

        return HandleResourceResponse(netTask.Result);
    }

    public ResourceOperationResult Update(IAssociatedElement element)
    {
        Logger.Trace($"Update: {HttpCommandUpdateGeoJson}, associated element " +
                     $"with DataId {element.CurrentDataId}");

        IRequestParamsData requestParamsData = _requestParamsData.Create();
        requestParamsData.HttpCommand = HttpCommandUpdateGeoJson;
        requestParamsData.Parser = _requestParserBuilder.Build();

        // Only the element's coordinates are sent, serialized from GeoElementHelper.GetCoordinates
        // and addressed by its current data id.
        var body = new UpdateAssociatedElementRequest
        {
            DataId = element.CurrentDataId,
            Coordinates = JsonConvert.SerializeObject(GeoElementHelper.GetCoordinates(element))
        };

        requestParamsData.AddHttpParams(HttpParams, body);

        var netTask = _netManager.PerformRequestAsync(requestParamsData);
        netTask.Wait();
        netTask.Result.ResourceId = element.GeoJsonId;

        return HandleResourceResponse(netTask.Result);
    }

    public ResourceOperationResult CreateNotDrawingElement(int geoJsonId, IGeoElement geoElement)
    {
        Logger.Trace("RequestBulkCreate: custom_instances/geo_json/bulk_create");

        IRequestParamsData requestParamsData = _requestParamsData.Create();
        requestParamsData.HttpCommand = HttpCommandBulkCreate;
        requestParamsData.Parser = _requestParserBuilder.Build();

        // The single piece is parented to the geo-json itself and tagged NotDrawingElementCid, so
        // GetBulkCreateDataId can find its id in the reply.
        var commandBody = new GeoElementPieceRequest()
        {
            ParentDataId = geoJsonId,
            Coordinates = JsonConvert.SerializeObject(GeoElementHelper.GetCoordinates(geoElement)),
            Cid = NotDrawingElementCid
        };

        var body = new BulkCreateRequest()
        {
            DataId = geoJsonId,
            CollectionJson = JsonConvert.SerializeObject(new[] {commandBody})
        };

        requestParamsData.AddHttpParams(HttpParams, body);

        var netTask = _netManager.PerformRequestAsync(requestParamsData);
        netTask.Wait();
        // This path skips HandleBulkCreateResponse, so the created piece is not saved to the model
        // and _cidIds keeps whatever it held before.
        return HandleResourceResponse(netTask.Result, GetBulkCreateDataId);
    }

    public ResourceOperationResult Break(int geoJsonId, int pointDataId, int segmentDataId)
    {
        Logger.Trace("RequestBreak: custom_instances/geo_json/break");

        IRequestParamsData requestParamsData = _requestParamsData.Create();
        requestParamsData.HttpCommand = HttpCommandBreak;
        requestParamsData.Parser = _requestParserBuilder.Build();

        var body = new BreakRequest
        {
            DataId          = geoJsonId,
            PointDataId     = pointDataId,
            SegmentDataId   = segmentDataId
        };

        requestParamsData.AddHttpParams(HttpParams, body);

        var netTask = _netManager.PerformRequestAsync(requestParamsData);
        netTask.Wait();
        return HandleResourceResponse(netTask.Result);
    }

    public ResourceOperationResult Merge(int geoJsonId, int pointDataId, IList<int> segmentDataIds)
    {
        Logger.Trace("RequestMerge: custom_instances/geo_json/merge");
                    
        IRequestParamsData requestParamsData = _requestParamsData.Create();
        requestParamsData.HttpCommand = HttpCommandMerge;
        requestParamsData.Parser = _requestParserBuilder.Build();

        var body = new MergeRequest
        {
            DataId          = geoJsonId,
            PointDataId     = pointDataId,
            SegmentDataIds  = segmentDataIds.ToArray()
        };
                
        requestParamsData.AddHttpParams( HttpParams, body );
                    
        var netTask = _netManager.PerformRequestAsync(requestParamsData);
        netTask.Wait();
        return HandleResourceResponse( netTask.Result );
    }

    public ResourceOperationResult LineBreak(int geoJsonId, IGeoElement line, 
                                             int lineParentId, Coordinates coordinates)
    {
        // The cast requires GetCoordinates to return a jagged double array of [longitude,
        // latitude] positions; any other shape throws InvalidCastException.
        var linePoints = (double[][])GeoElementHelper.GetCoordinates(line);
        var breakLineSegment = LineSegmentFinder.Find(linePoints, coordinates);
        // When no segment of the line contains the coordinates, nothing is sent and an error
        // result carrying the geo-json id is returned.
        if (!breakLineSegment.HasValue)
        {
            const string message = $"Coordinates doesn't belongs to line";
            return new ResourceOperationResult(geoJsonId, ResourceAccess.ERROR, message);
        }

        IList<GeoElementPieceRequest> bulkCreatePieces = 
            BuildBulkCreateRequestForLineBreak(linePoints, lineParentId,
                                               coordinates, breakLineSegment.Value);
        // Creates the break point and both halves in one request. On success,
        // HandleBulkCreateResponse saves them to the model and refills _cidIds.
        ResourceOperationResult createResult = RequestBulkCreate(geoJsonId, bulkCreatePieces);
        if (createResult.Status != ResourceAccess.SUCCESS)
        {
            return createResult;
        }

        // Reads the server ids of the three pieces just created, by cid, so the break point gets
        // both halves as parents. All three cids must be in the reply, because the indexer throws
        // KeyNotFoundException for a missing key.
        int breakPointId = _cidIds[BreakPointPeaceCid];
        var brokenLineSegmentIds = new[] {_cidIds[FirstBrokenLineSegmentCid], _cidIds[SecondBrokenLineSegmentCid]};
        return RequestAddParents(geoJsonId, breakPointId, brokenLineSegmentIds);
    }

    public ResourceOperationResult RequestAddParents(int geoJsonId, int childId, IList<int> parentDataIds)
    {
        Logger.Trace("RequestAddParents: custom_instances/geo_json/add_parents");

        IRequestParamsData requestParamsData = _requestParamsData.Create();
        requestParamsData.HttpCommand = HttpCommandAddParents;
        requestParamsData.Parser = _requestParserBuilder.Build();

        // One child-parents entry links the child to every listed parent. It is serialized to JSON
        // text inside the body rather than sent as a nested object.
        ChildParents[] childParents = new[]
        {
            new ChildParents
            {
                DataId = childId,
                ParentsIds = parentDataIds.ToArray()
            }
        };

        var body = new AddParentsRequest
        {
            DataId = geoJsonId,
            ChildParentsDataJson = JsonConvert.SerializeObject(childParents)
        };

        requestParamsData.AddHttpParams(HttpParams, body);

        var netTask = _netManager.PerformRequestAsync(requestParamsData);
        netTask.Wait();

        return HandleAddParentsResponse(geoJsonId, netTask.Result);
    }

    public ResourceOperationResult RequestRemoveFromParents(int geoJsonId, int childId, IList<int> parentDataIds)
    {
        Logger.Trace("RequestAddParents: custom_instances/geo_json/remove_from_parents");

        IRequestParamsData requestParamsData = _requestParamsData.Create();
        requestParamsData.HttpCommand = HttpCommandRemoveFromParents;
        requestParamsData.Parser = _requestParserBuilder.Build();

        // Same body shape as RequestAddParents but sent to remove_from_parents. Success is judged
        // only by the reply status.
        ChildParents[] childParents = new[]
        {
            new ChildParents
            {
                DataId = childId,
                ParentsIds = parentDataIds.ToArray()
            }
        };

        var body = new AddParentsRequest
        {
            DataId = geoJsonId,
            ChildParentsDataJson = JsonConvert.SerializeObject(childParents)
        };

        requestParamsData.AddHttpParams(HttpParams, body);

        var netTask = _netManager.PerformRequestAsync(requestParamsData);
        netTask.Wait();

        return HandleAddParentsResponse(geoJsonId, netTask.Result);
    }

    private bool IsDrawingType(FeatureCollection featureCollection)
    {
        string collectionType = GetCollectionType(featureCollection);
        // The "type" property must equal "drawing" in any letter case, and the collection must be
        // empty or have a first feature without data_id. Example: type "Drawing" with no features
        // matches; type "drawing" whose first feature carries data_id does not.
        return FeatureCollectionDrawingType.Equals(collectionType, StringComparison.InvariantCultureIgnoreCase)
               && (featureCollection.Features.Count == 0
                   || !IsLinked(featureCollection.Features.FirstOrDefault()));
    }

    private string GetCollectionType(FeatureCollection collection)
    {
        object value = string.Empty;
        // A null collection, null properties or a missing "type" key all give the empty string,
        // which never matches "drawing".
        return collection?.Properties?.TryGetValue(TypeKey, out value) == true
            ? Convert.ToString(value)
            : string.Empty;
    }

    private bool IsLinked(Feature feature)
    {
        // Only the presence of the data_id key marks a feature as linked; its value is ignored.
        return feature.Properties.TryGetValue(DataIdKey, out object _);
    }
    
    private ResourceOperationResult CreateGeoJsonOffline()
    {
        return new ResourceOperationResult(_geoJsonsModel.CreateNewGeoJson(), ResourceAccess.SUCCESS, "");
    }

    private IReply RequestCreateNewGeoJson(int customObjectId, int fieldId)
    {
        Logger.Debug($"RequestCreateNewGeoJson: {HttpCommandCreateGeoJson}");
            
        IRequestParamsData requestParamsData = _requestParamsData.Create();
        requestParamsData.HttpCommand = HttpCommandCreateGeoJson;
        requestParamsData.Parser = _requestParserBuilder.Build();
        var body = new CreateGeoJsonRequest
        {
            CustomObjectId = customObjectId,
            FieldId = fieldId
        };
        requestParamsData.AddHttpParams(HttpParams, body);

        var netTask = _netManager.PerformRequestAsync(requestParamsData);
        netTask.Wait();

        return netTask.Result;
    }

    private ResourceOperationResult HandleCreateGeoJsonResponse(IReply reply)
    {
        if (reply.Status != NetOperation.OK)
        {
            return HandleResourceResponse(reply);
        }

        // The reply's Id names the new geo-json, and its GeoJson text is saved locally under that
        // id.
        CreateGeoJsonResponse data = reply.GetParsData<CreateGeoJsonResponse>();

        if (data == null)
        {
            return new ResourceOperationResult(DefaultId, ResourceAccess.ERROR, "");
        }

        if (!TrySaveGeoJson(data.Id, data.GeoJson, out string errorMessage))
        {
            return new ResourceOperationResult(data.Id, ResourceAccess.ERROR, errorMessage);
        }

        return new ResourceOperationResult(data.Id, ResourceAccess.SUCCESS, "");
    }

    private ResourceOperationResult HandleSyncResponse(int geoJsonId, IReply reply)
    {
        if (reply.Status != NetOperation.OK)
        {
            return HandleResourceResponse(reply);
        }

        GeoJsonResponse data = reply.GetParsData<GeoJsonResponse>();
        if (data == null)
        {
            return new ResourceOperationResult(geoJsonId, ResourceAccess.ERROR, "");
        }

        // Updated when the stored collections differ from the server's, NotModified otherwise.
        string stored = JsonConvert.SerializeObject(_geoJsonsModel.GetGeoJson(geoJsonId));
        // The snapshot above has to be serialized before this call, because saving replaces what
        // the model returns for this id.
        if (!TrySaveGeoJson(geoJsonId, data.GeoJson, out string errorMessage))
        {
            return new ResourceOperationResult(geoJsonId, ResourceAccess.ERROR, errorMessage);
        }

        return new ResourceOperationResult(geoJsonId,
            stored == JsonConvert.SerializeObject(_geoJsonsModel.GetGeoJson(geoJsonId))
                ? ResourceAccess.NotModified
                : ResourceAccess.Updated, "");
    }

    private bool TrySaveGeoJson(int geoJsonId, string geoJson, out string errorMsg)
    {
        // A null geo-json string is read as "[]", so the model receives an empty list rather than
        // nothing.
        IList<FeatureCollection> featureCollections = 
            DeserializeGeoJson(geoJson ?? EmptyGeoJsonString, out errorMsg);
        // Reached on a deserialization failure, with errorMsg set. A JSON literal null also
        // returns null here, but with an empty message.
        if (featureCollections == null)
        {
            return false;
        }

        // Collections are numbered before saving, so what the model holds carries fc_id values
        // matching list positions.
        IndexFeatureCollections(featureCollections);
        _geoJsonsModel.SaveRetrievedGeoJson(geoJsonId, featureCollections);
        return true;
    }

    private static IList<FeatureCollection> DeserializeGeoJson(string? json, out string errorMsg)
    {
        try
        {
            errorMsg = string.Empty;
            return JsonConvert.DeserializeObject<List<FeatureCollection>>(json);
        }
        catch (Exception e)
        {
            errorMsg = "Error occured during deserialization of GeoJson: " + e.Message;
            return null;
        }
    }

    private static void IndexFeatureCollections(IList<FeatureCollection> featuresCollections)
    {
        // Renumbers fc_id by list position, starting at 0 and replacing any existing value.
        // Example: three collections holding fc_id 7, nothing and 2 end up with 0, 1 and 2.
        int fcId = -1;
        foreach (FeatureCollection featureCollection in featuresCollections)
        {
            if (featureCollection.Properties.ContainsKey(FcIdKey))
            {
                featureCollection.Properties.Remove(FcIdKey);
            }
            
            featureCollection.Properties.Add(FcIdKey, ++fcId);
        }
    }

    private static int GetDataId(FeatureCollection featureCollection)
    {
        object value = -1;
        // Returns -1 for a null collection, null properties or no data_id key. Otherwise
        // Convert.ToInt32 turns the stored object, such as a long read by Newtonsoft.Json, into an
        // int.
        return featureCollection?.Properties?.TryGetValue(DataIdKey, out value) == true
            ? Convert.ToInt32(value)
            : -1;
    }

    private static int GetNewGeoJsonId(IReply reply)
    {
        // Returns -1 both for a non-OK status and for an OK reply whose data cannot be parsed.
        return reply.Status != NetOperation.OK
            ? -1
            : reply.GetParsData<CreateGeoJsonResponse>()?.Id ?? -1;
    }

    private void SetGeoJsonId(IList<FeatureCollection> featureCollections, int geoJsonId)
    {
        // First throws InvalidOperationException if no collection matches.
        // SaveDrawingCollectionToRemote calls this only after FirstOrDefault found a match in the
        // same unchanged list.
        SetDataId(featureCollections.First(IsDrawingType), geoJsonId);
    }

    private static void SetDataId(FeatureCollection collection, int dataId)
    {
        // The indexer adds data_id or overwrites an existing value.
        collection.Properties[DataIdKey] = dataId;
    }

    private IList<GeoElementPieceRequest> 
        BuildBulkCreateRequestForLineBreak(double[][] linePoints, int lineParentId, 
                                           Coordinates breakCoordinates, LineSegment breakLineSegment)
    {
        // The break point has no parent and is sent as a single [longitude, latitude] position,
        // GeoJSON's coordinate order.
        var breakPointPiece = new GeoElementPieceRequest()
        {
            ParentDataId = null,
            Coordinates = JsonConvert.SerializeObject(new[]
                                           {breakCoordinates.Longitude, breakCoordinates.Latitude}),
            Cid = BreakPointPeaceCid
        };

        // Keeps line points up to, but not including, the first one equal to the broken segment's
        // end. The double.Epsilon test makes matching effectively exact, and if no point matches,
        // the whole line is kept. Example: line (0,0),(1,0),(2,0),(3,0) broken at (1.5,0) in the
        // segment ending at (2,0) keeps (0,0),(1,0).
        List<double[]> firstLineSegment = 
            linePoints. 
                TakeWhile(x => Math.Abs(x[0] - breakLineSegment.End.Longitude) > double.Epsilon ||
                        Math.Abs(x[1] - breakLineSegment.End.Latitude) > double.Epsilon).
                ToList(); 
        // Appending the break point closes the first half. Continuing the example, it becomes
        // (0,0),(1,0),(1.5,0), with three points.
        firstLineSegment.Add(new[] {breakCoordinates.Longitude, breakCoordinates.Latitude});

        var firstLinePiece = new GeoElementPieceRequest()
        {
            ParentDataId = lineParentId,
            Coordinates = JsonConvert.SerializeObject(firstLineSegment.ToArray()),
            Cid = FirstBrokenLineSegmentCid
        };

        List<double[]> secondLineSegment;
        // When the segment's start and end differ, the second half begins at the break point.
        // Otherwise it starts directly from the line points.
        if (!breakLineSegment.Start.Equals(breakLineSegment.End)) 
        {
            secondLineSegment = new List<double[]> {new[] {breakCoordinates.Longitude, breakCoordinates.Latitude}};
        }
        else
        {
            secondLineSegment = new List<double[]>();
        }
        // Skips one fewer point than the first half holds, so the copy resumes at the segment end.
        // In the example, Skip(2) yields (2,0),(3,0), giving a second half of (1.5,0),(2,0),(3,0).
        secondLineSegment.AddRange(linePoints.Skip(firstLineSegment.Count - 1));

        // Both halves are parented to lineParentId but carry different cids, so their ids can be
        // told apart in the reply.
        var secondLinePiece = new GeoElementPieceRequest()
        {
            ParentDataId = lineParentId,
            Coordinates = JsonConvert.SerializeObject(secondLineSegment.ToArray()),
            Cid = SecondBrokenLineSegmentCid
        };

        return new List<GeoElementPieceRequest> {breakPointPiece, firstLinePiece, secondLinePiece};
    }
    
    private ResourceOperationResult RequestBulkCreate(int geoJsonId, IList<GeoElementPieceRequest> pieces)
    {
        Logger.Debug("RequestBulkCreate: custom_instances/geo_json/bulk_create");

        IRequestParamsData requestParamsData = _requestParamsData.Create();
        requestParamsData.HttpCommand = HttpCommandBulkCreate;
        requestParamsData.Parser = _requestParserBuilder.Build();
        var body = new BulkCreateRequest
        {
            DataId = geoJsonId,
            CollectionJson = JsonConvert.SerializeObject(pieces.ToArray())
        };
        requestParamsData.AddHttpParams(HttpParams, body);

        var netTask = _netManager.PerformRequestAsync(requestParamsData);
        netTask.Wait();
        return HandleBulkCreateResponse(geoJsonId, netTask.Result);
    }

    private ResourceOperationResult HandleBulkCreateResponse(int geoJsonId, IReply response)
    {
        if (response.Status != NetOperation.OK)
        {
            return HandleResourceResponse(response);
        }

        // The reply is read as the list of created pieces, each with an id, cid, coordinates and
        // optional custom object and record ids.
        List<GeoElementPieceResponse> data = response.GetParsData<List<GeoElementPieceResponse>>();

        if (data == null)
        {
            return new ResourceOperationResult(geoJsonId, ResourceAccess.ERROR, "");
        }

        SaveRetrievedBulkPieces(data);

        return new ResourceOperationResult(geoJsonId, ResourceAccess.SUCCESS, "");
    }

    private void SaveRetrievedBulkPieces(IEnumerable<GeoElementPieceResponse> pieces)
    {
        // Clearing first drops ids from any earlier bulk create, so LineBreak sees only this
        // reply's pieces. A reply with two pieces of the same cid makes Add throw
        // ArgumentException.
        _cidIds.Clear();
        foreach (GeoElementPieceResponse piece in pieces)
        {
            int id = SaveBulkPieceResponse(piece);
            _cidIds.Add(piece.Cid ?? DefaultId, id);
        }
    }

    private int SaveBulkPieceResponse(GeoElementPieceResponse response)
    {
        // A missing Cid, CustomObjectId or RecordId becomes -1, and a missing cid then maps to
        // NotValidElement.
        var element = new GeoObjectElement
        {
            Id = response.Id,
            Type = GetBulkPieceType(response.Cid ?? DefaultId),
            CoordinatesJson = response.Coordinates,
            CoId = response.CustomObjectId ?? DefaultId,
            CiId = response.RecordId ?? DefaultId
        };

        _geoJsonsModel.SaveGeoElement(element);

        return element.Id;
    }

    private GeoObjectElementType GetBulkPieceType(int cid)
    {
        // Cid 263 gives a point and 264 or 265 a line. Any other cid, including 267 and -1, gives
        // NotValidElement.
        return cid switch
        {
            BreakPointPeaceCid => GeoObjectElementType.PointElement,
            FirstBrokenLineSegmentCid or SecondBrokenLineSegmentCid => GeoObjectElementType.LineElement,
            _ => GeoObjectElementType.NotValidElement,
        };
    }

    private ResourceOperationResult HandleAddParentsResponse(int geoJsonId, IReply reply)
    {
        // Only the status is checked; on success the caller's geo-json id is returned, not
        // anything from the reply.
        return reply.Status != NetOperation.OK
            ? HandleResourceResponse(reply)
            : new ResourceOperationResult(geoJsonId, ResourceAccess.SUCCESS, "");
    }

    private ResourceOperationResult HandleResourceResponse(IReply reply, 
                                                           Func<IReply, int> GetOperationResultId = null)
    {
        // Translates network statuses into resource statuses. Every unlisted status falls through
        // to ERROR with the reply's error message.
        switch (reply.Status)
        {
            case NetOperation.OK:
                // The optional selector only chooses the id of a successful result. Without it,
                // and for every failure, reply.Id is used.
                var resultId = GetOperationResultId != null ? GetOperationResultId.Invoke(reply) : reply.Id;
                return new ResourceOperationResult(resultId, ResourceAccess.SUCCESS, "");

            case NetOperation.ALREADYLOCKED:
                return new ResourceOperationResult(reply.Id, ResourceAccess.LOCKED, reply.ErrorMessage);

            case NetOperation.NOTFOUND:
                return new ResourceOperationResult(reply.Id, ResourceAccess.NOT_FOUND, reply.ErrorMessage);
            
            case NetOperation.NeedAdditionalForce:
                return new ResourceOperationResult(reply.Id, ResourceAccess.Conflict, reply.ErrorMessage);

            case NetOperation.OPNOTAVAIL:
                return new ResourceOperationResult(reply.Id, ResourceAccess.NOT_AVAILABLE,
                           reply.ErrorMessage);

            default:
                return new ResourceOperationResult(reply.Id, ResourceAccess.ERROR, reply.ErrorMessage);
        }
    }

    private int GetAssociateDataId(IReply reply)
    {
        // A failed parse or missing Data gives -1.
        return reply.GetParsData<AssociateResponse>()?.Data?.Id ?? DefaultId;
    }

    private int GetBulkCreateDataId(IReply reply)
    {
        var pieceResponse = reply.GetParsData<List<GeoElementPieceResponse>>();

        // With no parsed list, or no piece tagged NotDrawingElementCid, the result is -1. Past
        // this check FirstOrDefault always finds a piece, so reading Id cannot hit null.
        if (pieceResponse == null || pieceResponse.All(x => x.Cid != NotDrawingElementCid))
        {
            return DefaultId;
        }
        return pieceResponse.FirstOrDefault(x => x.Cid == NotDrawingElementCid).Id;
    }
}
