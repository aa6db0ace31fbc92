using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Beans;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Dao;
using Zenralix.Interfaces.Components.Custom.GlobalScripts.Resources;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs.Args;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.Custom.GlobalScripts.Standard.Resources;

/// <summary>
/// Global scripts with one hash for the whole set, kept in IGlobalScriptsConfig. The scripts are
/// downloaded only when the server hash differs from the stored one.
/// </summary>
public class GlobalScriptsResourceStandard : IGlobalScriptsResource
{
    private const string HttpCommandGlobalScripts = "global_scripts";
    private const string HttpCommandGlobalScriptsHash = "global_scripts/hash";

    private readonly IGlobalScriptsDao _dao;
    private readonly IGlobalScriptsConfig _config;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _requestParserBuilder;

    public GlobalScriptsResourceStandard(IGlobalScriptsDao dao, IGlobalScriptsConfig config,
        INetManager netManager, IRequestParamsData requestParamsData, IParserFactory requestParserBuilder)
    {
        _dao = dao;
        _config = config;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _requestParserBuilder = requestParserBuilder;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public IList<GlobalScriptsItem> GetGlobalScripts()
    {
        return _dao.GetList();
    }

    /// <summary>
    /// The new hash is stored after the scripts, so an interrupted write is fetched again.
    /// </summary>
    public ResourceOperationResult SyncGlobalScripts()
    {
        var hashReply = Perform(HttpCommandGlobalScriptsHash);
        // If the hash request fails, the sync ends with its status and both events, and the
        // scripts are not requested.
        if (hashReply.Status != NetOperation.Ok)
        {
            return FinishedOperation(hashReply);
        }

        var hash = hashReply.GetParsData<GlobalScriptsHash>()?.Hash;
        // A null or empty server hash never matches, so the scripts are downloaded.
        if (!string.IsNullOrEmpty(hash) && hash == _config.Hash)
        {
            // This path returns without raising either event.
            return new ResourceOperationResult(hashReply.Id, ResourceAccess.SyncNotNeeded);
        }

        var reply = Perform(HttpCommandGlobalScripts);
        // The write runs only on an Ok reply.
        return FinishedOperation(reply, () =>
        {
            // The table is cleared first, so it holds only the latest set.
            _dao.ClearTable();
            // An Ok reply without a list leaves the table empty and still stores the hash. The
            // scripts are then not fetched again until the server hash changes.
            _dao.Insert(reply.GetParsData<List<GlobalScriptsItem>>() ?? []);
            // The hash can be null or empty here. The next sync then downloads again, since such a
            // hash never matches.
            _config.Hash = hash;
        });
    }

    private IReply Perform(string command)
    {
        Logger.Debug($"Perform {command}");
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = command;
        requestData.Parser = _requestParserBuilder.Build();
        var task = _netManager.PerformRequestAsync(requestData);
        task.Wait();
        return task.Result;
    }

    /// <summary>
    /// The store is written only on Ok; both events are raised for every outcome.
    /// </summary>
    private ResourceOperationResult FinishedOperation(IReply reply, Action processingOfResponse = null)
    {
        // Offline and Unavailable replies fall through to Fail.
        var status = reply.Status switch
        {
            NetOperation.Ok => ResourceAccess.Ok,
            NetOperation.Timeout => ResourceAccess.ResponseTimeout,
            _ => ResourceAccess.Fail
        };
        if (status == ResourceAccess.Ok)
        {
            processingOfResponse?.Invoke();
        }

        var result = new ResourceOperationResult(reply.Id, status, status == ResourceAccess.Ok ? "" : reply.ErrorMessage);
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
        ResourceItemAccessStatusChangeEvent?.Invoke(this, new StatusesResourceItemAccessEventArgs(result));
        return result;
    }

    /// <summary>
    /// Shape of the hash reply: a single "hash" member.
    /// </summary>
    [DataContract]
    private class GlobalScriptsHash
    {
        [DataMember(Name = "hash")]
        public string Hash { get; set; }
    }

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<GlobalScriptsResourceStandard>();
}
