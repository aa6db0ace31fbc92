/*
 * Keeps map view caches as local records of the custom object with alias map_view_cache, and
 * fetches them from the server when the local copy can't be used. A read looks up the newest
 * matching record and checks its expiry_date and status fields. It then either returns the
 * record's decompressed data or blocks on a network request, whose reply is saved under a computed
 * record id as ready and synchronized. Cache data is stored as base64 text that may be
 * gzip-compressed, and updates gzip their data before storing it. Each public method first
 * resolves the cache object by alias and returns early (-1, a NotFound result, a log entry or
 * nothing) when it is missing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

using Zenralix.Interfaces.Components.Custom.Fields.Controllers;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.MapViewCaches;
using Zenralix.Interfaces.Components.Custom.MapViewCaches.Beans;
using Zenralix.Interfaces.Components.Custom.MapViewCaches.ParametersForNetRequests;
using Zenralix.Interfaces.Components.CommonComponents.InternetConnectionChecker;
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Controllers;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Controllers;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.RequestParams;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.TimeProviders;

using Newtonsoft.Json;


namespace Zenralix.Implementations.Components.Custom.MapViewCaches.Standard;


public class MapViewCacheControllerStandard : IMapViewCacheController
{

    #region Constants

    /// <summary>
    /// Key under which the GetCacheRequestData object is attached to the request's HTTP parameters.
    /// </summary>
    private const string HttpParams = "params";
    /// <summary>
    /// Server command path used for every cache fetch in GetServerCache.
    /// </summary>
    private const string HttpCommandGetCache = "custom_instances/views/cache";
    /// <summary>
    /// Alias of the custom object whose local records hold the caches; each public method resolves
    /// it before touching any record.
    /// </summary>
    private const string DefaultCoAlias = "map_view_cache";

    #endregion

    #region Private members

    private readonly ICustomInstanceController _instanceController;
    private readonly ICustomObjectController _objectController;
    private readonly ICustomViewController _viewController;
    private readonly ICustomFieldController _fieldController;

    private readonly IInternetConnectionChecker _internetConnectionChecker;
    private readonly IServerTimeProviderReadOnly _serverTimeProvider;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;
    private readonly INetManager _netManager;

    /// <summary>
    /// Request data keyed by reply id, filled after each server fetch; TryAdd leaves an existing
    /// entry in place when a reply id repeats.
    /// </summary>
    private readonly ConcurrentDictionary<int, object> _replyParams = new ConcurrentDictionary<int, object>();

    /// <summary>
    /// Any status other than Offline counts as online, so a poor connection still sends GetCache
    /// to the server.
    /// </summary>
    private bool IsInternetConnectionAvailable
    {
        get
        {
            // Queried afresh on every read of the property, so one GetCache call may ask the
            // checker more than once.
            var result = _internetConnectionChecker.RemoteHostStatus();
            
            return result != NetworkConnectionStatuses.Offline;
        }
    }
    
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<MapViewCacheControllerStandard>();
    
    /// <summary>
    /// Хранение статуса последней сетевой операции.
    /// </summary>
    private NetOperation _statusesNetOperation;

    #endregion


    #region Ctor

    /// <summary>
    /// Dependencies are stored as given; none is checked for null here.
    /// </summary>
    public MapViewCacheControllerStandard(ICustomInstanceController instanceController,
        ICustomObjectController objectController,
        ICustomFieldController fieldController,
        IInternetConnectionChecker internetConnectionChecker,
        IServerTimeProviderReadOnly serverTimeProvider,
        ICustomViewController viewController,
        IRequestParamsData requestParamsData,
        IParserFactory requestParserBuilder,
        INetManager netManager)
    {
        _instanceController = instanceController;
        _objectController = objectController;
        _internetConnectionChecker = internetConnectionChecker;
        _serverTimeProvider = serverTimeProvider;

        _viewController = viewController;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
        _netManager = netManager;
        _fieldController = fieldController;
    }
    #endregion

    #region Public members

    #region Implementation of IMapViewCacheController

    /// <summary>
    /// View-level lookup: the local conditions put null in parent_model and parent_id, and zero
    /// ciId and embeddedCoId reach the server request, so no embedded-to block is sent and no
    /// parent fields are saved.
    /// </summary>
    public ResourceOperationResult<string> GetCache(int coId, int viewId)
    {
        var cacheModel = _objectController.GetCustomObjectBy(DefaultCoAlias);
        
        if (cacheModel == null) return new ResourceOperationResult<string>(-1, ResourceAccess.NotFound, $"Can't detect modelId for alias: {DefaultCoAlias}");

        var localConditions = new Dictionary<string, object>{{"view_id", $"{viewId}"}, {"parent_model", null}, {"parent_id", null}};
        
        return GetCache(cacheModel.Id, localConditions, coId, viewId, 0, 0);
    }

    /// <summary>
    /// Record-level variant: the local lookup is narrowed to this parent record and model, and the
    /// server request carries them as the embedded-to block when ciId is positive.
    /// </summary>
    public ResourceOperationResult<string> GetCacheByRecord(int coId, int viewId, int ciId, int embeddedCoId)
    {
        var cacheModel = _objectController.GetCustomObjectBy(DefaultCoAlias);
        
        if (cacheModel == null) return new ResourceOperationResult<string>(-1, ResourceAccess.NotFound, $"Can't detect modelId for alias: {DefaultCoAlias}");
        
        var localConditions = new Dictionary<string, object>{{"view_id", $"{viewId}"}, {"parent_model", embeddedCoId}, {"parent_id", ciId}};
        
        return GetCache(cacheModel.Id, localConditions, coId, viewId, ciId, embeddedCoId);
    }

    /// <summary>
    /// Passes only view_id as a condition, unlike the GetCache lookups, and returns the
    /// LastSyncTime of the newest match, or -1 when the cache object or a matching record is
    /// missing.
    /// </summary>
    public long GetCacheSyncTime(int viewId)
    {
        var localConditions = new Dictionary<string, object> {{"view_id", $"{viewId}"}};
        
        var cacheModel = _objectController.GetCustomObjectBy(DefaultCoAlias);

        if (cacheModel == null) return -1;
        
        var custInstance = GetLocalCacheInstance(cacheModel.Id, localConditions);

        return custInstance?.LastSyncTime ?? -1;
    }

    public void RemoveExpiredCaches()
    {
        Logger.Debug("Perform RemoveExpiredCaches");
        
        var cacheModel = _objectController.GetCustomObjectBy(DefaultCoAlias);

        if (cacheModel == null) return;
        
        // The three-day shift keeps expired records for a grace period: one that expired at 10:00
        // today is only deleted once its expiry is earlier than now minus three days. The first
        // check is implied by the second, so both together act as the three-day test.
        var date = _serverTimeProvider.CurrentTime.AddDays(-3);

        // Scans every local record of the cache object; a record with an empty or unparseable
        // expiry_date never counts as expired and so is kept.
        var allCaches = _instanceController.GetModel().GetLocalInstancesBy(cacheModel.Id);
        
        foreach (var instance in allCaches)
        {
            if (IsCacheDateExpired(instance) && IsCacheDateExpired(instance, date))
            {
                Logger.Debug($"Delete expired cache - record ${instance.Id}");
                _instanceController.DeleteInstanceLocally(instance.CoId, instance.Id);
            }
        }
    }

    public void UpdateCacheByRecord(int viewId, int ciId, int embeddedCoId, string jsonString)
    {
        UpdateCacheBy(viewId, ciId, embeddedCoId, jsonString);
    }

    /// <summary>
    /// Passes null parent values so the lookup uses the same conditions as the view-level GetCache.
    /// </summary>
    public void UpdateCache(int viewId, string jsonString)
    {
        UpdateCacheBy(viewId, null, null, jsonString);
    }
    
    #endregion

    #endregion
    
    
    #region Private Members

    /// <summary>
    /// A fresh, ready local record is returned as LocalOk. An expired record is returned as
    /// NotFound only when offline; online, the error is logged and the server is asked. A fresh
    /// record that isn't ready is returned as NotFound offline and refetched online. With no local
    /// record, offline yields NotFound without data and online goes to the server. Local results
    /// always carry id -1.
    /// </summary>
    private ResourceOperationResult<string> GetCache(int cacheModelId,
        Dictionary<string, object> localConditions,
        int coId, int viewId, int ciId, int embeddedCoId)
    {
        var localCache = GetLocalCacheInstance(cacheModelId, localConditions);

        if (localCache != null)
        {
            if (IsCacheDateExpired(localCache))
            {
                if (IsInternetConnectionAvailable)
                {
                    // Only logged: execution falls through to the server fetch below, so an
                    // expired cache is replaced when online.
                    Logger.Error("Cache data is expired");
                }
                else
                {
                    // Offline, the stale data is still handed back, but as NotFound so callers can
                    // tell it isn't current; the message says whether the record was marked ready.
                    if (IsCacheDataReady(localCache))
                        return new ResourceOperationResult<string>(-1, ResourceAccess.NotFound, "Cache data is expired", GetData(localCache));
                    return new ResourceOperationResult<string>(-1, ResourceAccess.NotFound, "Cache data is expired and not ready", GetData(localCache));
                }
            }
            else
            {
                if (IsCacheDataReady(localCache))
                    return new ResourceOperationResult<string>(-1, ResourceAccess.LocalOk, string.Empty, GetData(localCache));
                // Not ready and online falls through to the server fetch; offline returns whatever
                // data the record holds.
                if (!IsInternetConnectionAvailable)
                    return new ResourceOperationResult<string>(-1, ResourceAccess.NotFound, "Cache data is not ready", GetData(localCache));
            }
        }

        if (!IsInternetConnectionAvailable) return new ResourceOperationResult<string>(-1, ResourceAccess.NotFound, "Map cache is not found");

        return GetServerCache(cacheModelId, coId, viewId, ciId, embeddedCoId);
    }
    
    /// <summary>
    /// 	Возвращает кеш карты из локальной базы на устройстве.
    /// </summary>
    /// <param name="coId">Id организационной единицы для хранения записей кэша</param>
    /// <param name="localConditions">Параметры</param>
    /// <returns>CustomInstance</returns>
    private CustomInstance GetLocalCacheInstance(int coId, Dictionary<string, object> localConditions)
    {
        // Several records may match; the one with the largest LastSyncTime is used, and callers
        // treat a null result as no local cache.
        var instances =_instanceController.Find(coId, localConditions, true);

        return instances.MaxBy(x=>x.LastSyncTime);
    }
    
    /// <summary>
    /// Проверка истек ли срок жизни кеша.
    /// </summary>
    /// <param name="instance">Модель кэша</param>
    /// <returns>Истек ли срок жизни кеша</returns>
    private bool IsCacheDateExpired(CustomInstance instance)
    {
        return IsCacheDateExpired(instance, _serverTimeProvider.CurrentTime);
    }
    
    /// <summary>
    /// The comparison is strict, so an expiry equal to date is not yet expired. An empty
    /// expiry_date never expires, and a value ToDateTime can't parse is logged and also counts as
    /// not expired. Example: an expiry of 12:00 checked against 12:01 gives true.
    /// </summary>
    private bool IsCacheDateExpired(CustomInstance instance, DateTime date)
    {
        var expiryDate = GetValueBy(instance, "expiry_date");
        
        if (string.IsNullOrEmpty(expiryDate)) return false;
        
        try
        {
            var expiryDateTime = expiryDate.ToDateTime();

            if (expiryDateTime < date) return true;
        }
        catch (Exception e)
        {
            Logger.Error("Parse date: " + e.Message + " " + e.StackTrace, e);
        }
        return false;
    }
    
    private static string GetValueBy(CustomInstance instance, string alias)
    {
        // Takes the first dynamic parameter whose alias matches; a missing parameter or a null
        // value becomes an empty string, so callers never get null.
        return instance.DynamicParams.FirstOrDefault(x => Equals(x.Alias, alias))?.Value ?? string.Empty;
    }
    
    /// <summary>
    /// Проверка на готовность данных кэша.
    /// </summary>
    /// <param name="instance">Модель кэша</param>
    /// <returns>Проверка на готовность данных</returns>
    private bool IsCacheDataReady(CustomInstance instance)
    {
        var status = GetValueBy(instance, "status");
        // The match on ready ignores case; a missing status reads as empty and so as not ready.
        return status.ToLower().Equals("ready");
    }

    /// <summary>
    /// Возвращает данные кеша из моделей.
    /// </summary>
    /// <param name="instance">Модель кэша</param>
    /// <returns>Данные кэша</returns>
    private string GetData(CustomInstance instance)
    {
        var data = GetValueBy(instance, "data");

        return Decompress(data);
    }
    
    /// <summary>
    /// Inverse of Compress(string): base64-decode, gunzip if the bytes carry a gzip header, then
    /// read as UTF-8. Empty input short-circuits to an empty string; invalid base64 makes
    /// Convert.FromBase64String throw FormatException, which propagates to the caller.
    /// </summary>
    private string Decompress(string input)
    {
        if (string.IsNullOrEmpty(input)) return string.Empty;
        
        var compressedBytes = Convert.FromBase64String(input);
 
        var decompressedBytes = Decompress(compressedBytes);

        return Encoding.UTF8.GetString(decompressedBytes);

    }

    private byte[] Decompress(byte[] input)
    {
        // Bytes without the gzip header are returned unchanged, so plain base64-encoded UTF-8 text
        // is accepted as well.
        if (!IsGzipCompressed(input)) return input; 
                
        using (var memStream = new MemoryStream(input))
        {
            using (var eStream = new GZipStream(memStream, CompressionMode.Decompress))
            {
                using (var resultStream = new MemoryStream())
                {
                    eStream.CopyTo(resultStream);
                    
                    resultStream.Position = 0;
                            
                    return resultStream.ToArray();
                }
            }
        }
    }

    private bool IsGzipCompressed(byte[] data)
    {
        // Fewer than two bytes can't hold the header, so an empty array counts as uncompressed.
        if (data.Length < 2) return false;
            
        // Compares against the two fixed bytes that open every gzip stream.
        return data[0] == 0x1F && data[1] == 0x8B;
    }
    
    /// <summary>
    /// Получение кэша карты с сервера.
    /// </summary>
    /// <param name="cacheModelId">Id организационной единицы для хранения записей кэша</param>
    /// <param name="coId">Id организационной единицы выполнения запроса</param>
    /// <param name="viewId">Id предстваления асинхронной модели</param>
    /// <param name="ciId">Id записи организационной единицы, породивший выполнения запроса</param>
    /// <param name="embeddedCoId">Id организационной единицы, породивший выполнения запроса</param>
    /// <returns>Кэш карты с сервера</returns>
    private ResourceOperationResult<string> GetServerCache(int cacheModelId, int coId, int viewId, int ciId,int embeddedCoId)
    {
        // The view may be absent; its appearance and alias then go out as null while the view id
        // is still sent.
        var view = _viewController.GetEntryBy(coId, viewId);

        // EmbeddedTo is built only for a positive ciId; its model alias comes from the
        // embeddedCoId object and is null if that object isn't found. The view type is always map.
        var data = new GetCacheRequestData
        {
            CoId = coId,
            AppearanceId = view?.Appearance ?? null,
            EmbeddedTo = ciId <= 0 ? null : new EmbeddedToRequestData
            {
                Model = _objectController.GetCustomObjectBy(embeddedCoId)?.Alias ?? null,
                RecordId = ciId
            },
            View = new ViewRequestData
            {
                Alias = view?.Alias ?? null,
                Id = viewId,
                Type = "map"
            }
        };
        var requestParams = _requestParamsData.Create();
        requestParams.HttpCommand = HttpCommandGetCache;
        requestParams.Parser = _requestParserBuilder.Build();
        
        requestParams.AddHttpParams(HttpParams, data);

        var task = _netManager.PerformRequestAsync(requestParams);
        // Blocks the calling thread until the request completes, so Result below is read without
        // further waiting.
        task.Wait();
        _replyParams.TryAdd(task.Result.Id, data);

        return FinishedOperationGetCache(task.Result, cacheModelId, viewId, ciId, embeddedCoId);
    }

    /// <summary>
    /// Завершения сетевого взаимодействия при получении кэша карты с сервера.
    /// </summary>
    /// <param name="reply">Модель ответа при запросе</param>
    /// <param name="cacheModelId">Id организационной единицы для хранения записей кэша</param>
    /// <param name="viewId">Id предстваления асинхронной модели</param>
    /// <param name="ciId">Id записи организационной единицы, породивший выполнения запроса</param>
    /// <param name="embeddedCoId">Id организационной единицы, породивший выполнения запроса</param>
    /// <returns>Результат сетевого взаимодействия при получении кэша карты с сервера</returns>
    private ResourceOperationResult<string> FinishedOperationGetCache(IReply reply, 
        int cacheModelId, int viewId, int ciId,int embeddedCoId)
    {
        // Records the reply status on the instance before mapping it to a result.
        _statusesNetOperation = reply.Status;
        
        switch (_statusesNetOperation)
        {
            
            case NetOperation.Success:
            {
                // On success the parsed cache is stored locally first and only then decompressed
                // for the caller, so a later GetCache can answer from the local record while it is
                // fresh.
                var mapViewCache = reply.GetParsData<MapViewCache>();
                
                SaveMapViewCache(cacheModelId, viewId, ciId, embeddedCoId, mapViewCache);

                return new ResourceOperationResult<string>(reply.Id, ResourceAccess.Ok, string.Empty, Decompress(mapViewCache.Data));
            }
            // Connection errors are reported as such; every other non-success status becomes
            // NotFound with the reply's error message.
            case NetOperation.ConnectionError:
                return new ResourceOperationResult<string>(reply.Id, ResourceAccess.ConnectionError, reply.ErrorMessage);
            default:
                return new ResourceOperationResult<string>(reply.Id, ResourceAccess.NotFound, reply.ErrorMessage);
        }
    }
    
    /// <summary>
    /// Сохранение кэша карты в локальной базе.
    /// </summary>
    /// <param name="cacheModelId">Id организационной единицы для хранения записей кэша</param>
    /// <param name="viewId">Id предстваления асинхронной модели</param>
    /// <param name="ciId">Id записи организационной единицы, породивший выполнения запроса</param>
    /// <param name="embeddedCoId">Id организационной единицы, породивший выполнения запроса</param>
    /// <param name="mapViewCache">Кэш карты</param>
    private void SaveMapViewCache(int cacheModelId, int viewId, int ciId, int embeddedCoId, MapViewCache mapViewCache)
    {
        // Field metadata of the cache object; a missing field still gets a holder, with DynParamId
        // -1 and the default type given below.
        var fields = _fieldController.GetModel().GetCustomFields(cacheModelId) ?? new List<ICustomField>();
        
        IList<CustomFieldValueHolder> holders = new List<CustomFieldValueHolder>();
        
        var field = fields.FirstOrDefault(x => x.Alias.Equals("data"));
        holders.Add(new CustomFieldValueHolder
        {
            FieldAlias = "data",
            DynParamId = field?.Id ?? -1,
            FieldType = field?.FieldType ?? CustomFieldType.Memo,
            FieldValue = mapViewCache.Data,
            FieldVisibleValue = mapViewCache.Data
        });

        // parent_id is written only for a nonzero ciId, and parent_model only for a positive
        // embeddedCoId, so view-level caches leave both unset.
        if (ciId != 0)
        {
            field = fields.FirstOrDefault(x => x.Alias.Equals("parent_id"));
            holders.Add(new CustomFieldValueHolder
            {
                FieldAlias = "parent_id",
                DynParamId = field?.Id ?? -1,
                FieldType = field?.FieldType ?? CustomFieldType.Integer,
                FieldValue = $"{ciId}",
                FieldVisibleValue = $"{ciId}"
            });
        }
        
        field = fields.FirstOrDefault(x => x.Alias.Equals("view_id"));
        holders.Add(new CustomFieldValueHolder
        {
            FieldAlias = "view_id",
            DynParamId = field?.Id ?? -1,
            FieldType = field?.FieldType ?? CustomFieldType.ForeignKey,
            FieldValue = $"{viewId}",
            FieldVisibleValue = $"{viewId}"
        });
        
        if (embeddedCoId > 0)
        {
            field = fields.FirstOrDefault(x => x.Alias.Equals("parent_model"));
            holders.Add(new CustomFieldValueHolder
            {
                FieldAlias = "parent_model",
                DynParamId = field?.Id ?? -1,
                FieldType = field?.FieldType ?? CustomFieldType.ForeignKey,
                FieldValue = $"{embeddedCoId}",
                FieldVisibleValue = $"{embeddedCoId}"
            });
        }
        
        // Server-fetched caches are always stored as ready.
        field = fields.FirstOrDefault(x => x.Alias.Equals("status"));
        holders.Add(new CustomFieldValueHolder
        {
            FieldAlias = "status",
            DynParamId = field?.Id ?? -1,
            FieldType = field?.FieldType ?? CustomFieldType.String,
            FieldValue = "ready",
            FieldVisibleValue = "ready"
        });

        field = fields.FirstOrDefault(x => x.Alias.Equals("expiry_date"));
        
        // NoCache stores the current time, so the record counts as expired once the clock moves
        // past it. An empty ExpiryDate gives now plus two days; otherwise the server's date is
        // parsed. Example: fetched at 10:00 with no expiry date, the cache stays fresh until 10:00
        // two days later.
        var expiryDateTime = mapViewCache.NoCache ? _serverTimeProvider.CurrentTime : string.IsNullOrEmpty(mapViewCache.ExpiryDate) ? _serverTimeProvider.CurrentTime.AddDays(2) : mapViewCache.ExpiryDate.ToDateTime();
        
        holders.Add(new CustomFieldValueHolder
        {
            FieldAlias = "expiry_date",
            DynParamId = field?.Id ?? -1,
            FieldType = field?.FieldType ?? CustomFieldType.DateTime,
            FieldValue = expiryDateTime.ToZenralixFormatString(),
            FieldVisibleValue = expiryDateTime.ToZenralixFormatString()
        });

        // The record id is derived from the view and parent record: viewId 7 with ciId 3 gives 700
        // + 300000 = 300700, and a view-level cache (ciId 0) for view 7 gets 700. Repeated fetches
        // for the same pair therefore write to the same id.
        var id = viewId * 100 + ciId * 100000;

        _instanceController.SetCustomFieldsValues(cacheModelId, id, holders);
        // Marks the record Synchronized after its values are written.
        _instanceController.SetStates(cacheModelId, id, CustomInstanceStatuses.Synchronized, true);
    }
    
    /// <summary>
    /// Only the data field of the newest matching record is replaced; status and expiry_date stay
    /// as they were. The lookup uses the same three conditions as GetCache, and a missing cache
    /// object, record or data field is logged and the update skipped.
    /// </summary>
    private void UpdateCacheBy(int viewId, int? ciId, int? embeddedCoId, string jsonString)
    {
        var cacheModel = _objectController.GetCustomObjectBy(DefaultCoAlias);

        if (cacheModel == null)
        {
            Logger.Error($"Can't update the cache because '{DefaultCoAlias}' model is missing");
            return;
        }
        
        var localConditions = new Dictionary<string, object>{{"view_id", $"{viewId}"}, {"parent_model", embeddedCoId}, {"parent_id", ciId}};
        
        var localCache = GetLocalCacheInstance(cacheModel.Id, localConditions);

        if (localCache == null)
        {
            Logger.Error($"Can't update the cache for {nameof(viewId)} '{viewId}' because record is missing");
            return;
        }

        var field = _fieldController.GetModel().GetCustomFieldBy(cacheModel.Id, "data");

        if (field == null)
        {
            Logger.Error($"Can't update the cache for {nameof(viewId)} '{viewId}' because field with alias '{"data"}' is missing");
            return;
        }
        
        IList<CustomFieldValueHolder> holders = new List<CustomFieldValueHolder>
        {
            new CustomFieldValueHolder
            {
                FieldAlias = "data",
                DynParamId = field.Id,
                FieldType = field.FieldType,
                FieldValue = Compress(jsonString),
                FieldVisibleValue = Compress(jsonString)
            }
        };

        _instanceController.SetCustomFieldsValues(cacheModel.Id, localCache.Id, holders);
        _instanceController.SetStates(cacheModel.Id, localCache.Id, CustomInstanceStatuses.Synchronized, true);
    }
    
    
    /// <summary>
    /// The input is encoded as UTF-8, gzip-compressed, then base64-encoded; a null input makes
    /// Encoding.GetBytes throw.
    /// </summary>
    private string Compress(string input)
    {
        var inputBytes = Encoding.UTF8.GetBytes(input);
        var compressedBytes = Compress(inputBytes);
        return Convert.ToBase64String(compressedBytes);
    }

    private byte[] Compress(byte[] input)
    {
        using (var memStream = new MemoryStream())
        {
            using (var eStream = new GZipStream(memStream, CompressionMode.Compress))
            {
                eStream.Write(input, 0, input.Length);
                eStream.Flush();
            }
            // ToArray runs after the GZipStream block is disposed, which writes the final
            // compressed data and trailer; MemoryStream.ToArray still works once the stream is
            // closed.
            return memStream.ToArray();
        }
    }

    #endregion

}
