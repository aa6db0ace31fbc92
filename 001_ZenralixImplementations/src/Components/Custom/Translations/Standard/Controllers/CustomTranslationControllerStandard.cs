using Zenralix.Implementations.Components.Custom.Translations.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Translations.Controllers;
using Zenralix.Interfaces.Components.Custom.Translations.Controllers.ParametersForNetRequests;
using Zenralix.Interfaces.Components.Custom.Translations.Models;
using Zenralix.Interfaces.Components.Custom.Translations.Models.Beans;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.Translations.Standard.Controllers;

/// <summary>
/// Per-object translations. The update list gives the server hash of every object's translations;
/// only objects whose hash differs from the stored one are downloaded again.
/// </summary>
public class CustomTranslationControllerStandard : ICustomTranslationController
{
    private const string HttpParams = "params";
    private const string HttpCommandTranslations = "custom_objects/translations";
    private const string HttpCommandTranslationsUpdates = "custom_objects/translations/updates";
    private const string HttpCommandTranslationsArchive = "custom_objects/translations/archive";
    /// <summary>
    /// Stands for no major model. Until SetMajorModel is called, lookups with coId 0 or below ask
    /// the model for object -1.
    /// </summary>
    private const int FakeId = -1;

    private readonly ICustomTranslationModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;
    private int _majorModelId = FakeId;

    public CustomTranslationControllerStandard(ICustomTranslationModel model, INetManager netManager,
        IRequestParamsData requestParamsData, IParserFactory requestParserBuilder)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    /// <summary>
    /// A lookup without an object (coId 0 or below) reads the major model's translations.
    /// </summary>
    public string GetFieldTranslationBy(int coId, string name, string language)
    {
        return _model.GetFieldTranslationBy(coId > 0 ? coId : _majorModelId, name, language);
    }

    public void SyncCustomTranslations(int coId)
    {
        // The task is not returned, so the outcome reaches callers only through the events.
        Task.Run(() => SyncCustomTranslationsSync(coId));
    }

    public ResourceOperationResult SyncCustomTranslationsSync(int coId)
    {
        // The object id is sent under the "params" key. This call blocks until the reply arrives.
        var reply = Perform(HttpCommandTranslations, new SyncTranslations { CoId = coId });
        var status = reply.Status switch
        {
            NetOperation.Ok => ResourceAccess.Ok,
            NetOperation.Timeout => ResourceAccess.ResponseTimeout,
            _ => ResourceAccess.Fail
        };
        if (status == ResourceAccess.Ok)
        {
            var response = reply.GetParsData<CustomTranslationsResponse>();
            // A missing response or item list stores an empty list, and the hash passed on is then
            // null.
            var translations = (response?.Items ?? [])
                .Select(item => (CustomTranslation)new CustomTranslationStandard(coId, item.Name, item.Value))
                .ToList();
            _model.SetCustomTranslations(coId, translations, response?.Hash);
        }

        // The result carries coId, not the reply id, so item listeners can tell which object
        // finished.
        var result = new ResourceOperationResult(coId, status, status == ResourceAccess.Ok ? "" : reply.ErrorMessage);
        // TabBar rebuilds its titles on an Ok item event.
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
        ResourceItemAccessStatusChangeEvent?.Invoke(this, new StatusesResourceItemAccessEventArgs(result));
        return result;
    }

    public ICustomTranslationModelReadOnly GetModel()
    {
        return _model;
    }

    /// <summary>
    /// Null when the server does not answer Ok or sends no link.
    /// </summary>
    public async Task<string> GetArchiveLink()
    {
        // Built with CreateRequest rather than Perform, so it awaits instead of blocking and logs
        // no command.
        var reply = await _netManager.PerformRequestAsync(CreateRequest(HttpCommandTranslationsArchive, null));
        if (reply.Status != NetOperation.Ok)
        {
            Logger.Error($"GetArchiveLink: {reply.Status} {reply.ErrorMessage}");
            return null;
        }

        // An Ok reply that parses to nothing also gives null.
        return reply.GetParsData<CustomTranslationsArchiveResult>()?.Link;
    }

    /// <summary>
    /// Empty when the request fails, so a failed check downloads nothing.
    /// </summary>
    public IList<int> GetModelsWithChangedTranslations()
    {
        var reply = Perform(HttpCommandTranslationsUpdates, null);
        if (reply.Status != NetOperation.Ok)
        {
            Logger.Error($"GetModelsWithChangedTranslations: {reply.Status} {reply.ErrorMessage}");
            return new List<int>();
        }

        // Example: server 5:"a" and 7:"c" against stored 5:"a" and 7:"b" gives [7]. Objects stored
        // only locally are never listed. A coId the server sends twice with a differing hash
        // appears twice.
        return (reply.GetParsData<List<CustomTranslationsUpdatesResponse>>() ?? [])
            .Where(update => update.Hash != _model.GetHash(update.CoId))
            .Select(update => update.CoId)
            .ToList();
    }

    public void SetMajorModel(int majorModelId)
    {
        _majorModelId = majorModelId;
    }

    private IRequestParamsData CreateRequest(string command, object parameters)
    {
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = command;
        requestData.Parser = _requestParserBuilder.Build();
        if (parameters != null)
        {
            requestData.AddHttpParams(HttpParams, parameters);
        }

        return requestData;
    }

    private IReply Perform(string command, object parameters)
    {
        Logger.Debug($"Perform {command}");
        var task = _netManager.PerformRequestAsync(CreateRequest(command, parameters));
        // Blocks the calling thread until the request completes.
        task.Wait();
        return task.Result;
    }

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomTranslationControllerStandard>();
}
