using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.HashedLists.Standard;

/// <summary>
/// The shared part of the controllers of server lists that come with a hash (activities, sites).
/// A sync first asks for the list's hash (command + "/hash") and downloads the list only when the
/// hash differs from the stored one or nothing is stored.
/// </summary>
public abstract class HashedListControllerStandard<TItem, TStandard> where TStandard : TItem
{
    private const string HttpParams = "params";

    /// <summary>
    /// A static field in a generic class exists once per closed type, so each list type gets its
    /// own logger.
    /// </summary>
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<HashedListControllerStandard<TItem, TStandard>>();

    private readonly string _command;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _parserFactory;

    protected HashedListControllerStandard(string command, INetManager netManager,
        IRequestParamsData requestParamsData, IParserFactory parserFactory)
    {
        _command = command;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _parserFactory = parserFactory;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    protected abstract string StoredHash { get; }

    protected abstract bool HasStoredItems { get; }

    protected abstract string ParseHash(IReply reply);

    protected abstract void Store(IList<TItem> items, string hash);

    /// <summary>
    /// Runs in the background; ResourceAccessStatusChangeEvent tells the outcome (Success also
    /// when the stored list is current).
    /// </summary>
    protected void SyncInBackground()
    {
        // Exceptions from SyncNow are caught and turned into Error, so each sync raises
        // ResourceAccessStatusChangeEvent once.
        Task.Run(() =>
        {
            try
            {
                Finished(SyncNow());
            }
            catch (Exception e)
            {
                Logger.Error($"Sync of {_command} throw {e.Message} {e.StackTrace}", e);
                Finished(ResourceAccess.Error);
            }
        });
    }

    private ResourceAccess SyncNow()
    {
        var hashReply = Perform(_command + "/hash");
        if (hashReply.Status != NetOperation.Ok)
        {
            return ToResourceAccess(hashReply);
        }

        var hash = ParseHash(hashReply);
        // The download is skipped only when the hash is non-empty, equals the stored one and
        // stored items exist. An empty hash always forces a full download.
        if (!string.IsNullOrEmpty(hash) && hash == StoredHash && HasStoredItems)
        {
            Logger.Debug($"Sync of {_command}: the list is current");
            return ResourceAccess.Success;
        }

        var reply = Perform(_command);
        // A reply that is not Ok, or has no parsed list, ends the sync here and leaves the stored
        // list untouched. An Ok reply without data maps to Error.
        var items = reply.Status == NetOperation.Ok ? reply.GetParsData<List<TStandard>>() : null;
        if (items == null)
        {
            return ToResourceAccess(reply);
        }

        // The hash from this sync is stored with the items, so the next sync can compare against
        // it.
        Store(items.Cast<TItem>().ToList(), hash);
        return ResourceAccess.Success;
    }

    private IReply Perform(string command)
    {
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = command;
        requestData.Parser = _parserFactory.Build();
        requestData.AddHttpParams(HttpParams, new object());

        var task = _netManager.PerformRequestAsync(requestData);
        // Blocks until the reply arrives. This is reached only from the Task.Run in
        // SyncInBackground, never on the caller's thread.
        task.Wait();
        return task.Result;
    }

    /// <summary>
    /// Offline and Timeout have their own statuses. Every other status, Ok included, maps to Error.
    /// </summary>
    private ResourceAccess ToResourceAccess(IReply reply)
    {
        Logger.Debug($"Sync of {_command}: {reply.Status} {reply.ErrorMessage}");
        return reply.Status switch
        {
            NetOperation.Offline => ResourceAccess.NoInternetConnection,
            NetOperation.Timeout => ResourceAccess.ResponseTimeout,
            _ => ResourceAccess.Error
        };
    }

    private void Finished(ResourceAccess status)
    {
        ResourceAccessStatusChangeEvent?.Invoke(this, new StatusesResourceAccessEventArgs(status));
    }
}
