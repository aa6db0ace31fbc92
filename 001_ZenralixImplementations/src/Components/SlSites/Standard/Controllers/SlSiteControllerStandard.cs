using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenralix.Implementations.Components.SlSites.Standard.Models.Beans;
using Zenralix.Interfaces.Components.SlSites.Controllers;
using Zenralix.Interfaces.Components.SlSites.Models;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.Statuses;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.SlSites.Standard.Controllers;

/// <summary>
/// The server's site list (the places events are done at). A sync first asks for the list's hash
/// (sites/hash) and downloads the list (sites) only when the hash differs from the stored one or
/// nothing is stored.
/// </summary>
public class SlSiteControllerStandard : ISlSiteController
{
    private const string HttpParams = "params";
    private const string HttpCommandSites = "sites";
    private const string HttpCommandSitesHash = "sites/hash";

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<SlSiteControllerStandard>();

    private readonly ISlSiteModel _model;
    private readonly INetManager _netManager;
    private readonly IRequestParamsData _requestParamsData;
    private readonly IParserFactory _parserFactory;

    public SlSiteControllerStandard(
        ISlSiteModel model,
        INetManager netManager,
        IRequestParamsData requestParamsData,
        IParserFactory parserFactory)
    {
        _model = model;
        _netManager = netManager;
        _requestParamsData = requestParamsData;
        _parserFactory = parserFactory;
    }

    public event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;
    public event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;

    public IList<SlSite> GetSlSites()
    {
        return _model.GetSlSites();
    }

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public SlSite GetSlSiteBy(int id)
    {
        return _model.GetSlSiteBy(id);
    }

    /// <summary>
    /// Runs in the background; ResourceAccessStatusChangeEvent tells the outcome (Success also
    /// when the stored list is current).
    /// </summary>
    public void SyncSlSites()
    {
        Task.Run(() =>
        {
            try
            {
                Finished(SyncSlSitesSync());
            }
            catch (Exception e)
            {
                Logger.Error($"SyncSlSites throw {e.Message} {e.StackTrace}", e);
                Finished(ResourceAccess.Error);
            }
        });
    }

    private ResourceAccess SyncSlSitesSync()
    {
        var hashReply = Perform(HttpCommandSitesHash);
        if (hashReply.Status != NetOperation.Ok)
        {
            return ToResourceAccess(hashReply);
        }

        var hash = hashReply.GetParsData<SlSiteHash>()?.Hash;
        if (!string.IsNullOrEmpty(hash) && hash == _model.Hash && _model.GetSlSites().Count > 0)
        {
            Logger.Debug("SyncSlSites: the sites are current");
            return ResourceAccess.Success;
        }

        var reply = Perform(HttpCommandSites);
        var sites = reply.Status == NetOperation.Ok ? reply.GetParsData<List<SlSiteStandard>>() : null;
        if (sites == null)
        {
            return ToResourceAccess(reply);
        }

        _model.SetSlSites(sites.Cast<SlSite>().ToList());
        _model.Hash = hash;
        return ResourceAccess.Success;
    }

    private IReply Perform(string command)
    {
        var requestData = _requestParamsData.Create();
        requestData.HttpCommand = command;
        requestData.Parser = _parserFactory.Build();
        requestData.AddHttpParams(HttpParams, new object());

        var task = _netManager.PerformRequestAsync(requestData);
        task.Wait();
        return task.Result;
    }

    private static ResourceAccess ToResourceAccess(IReply reply)
    {
        Logger.Debug($"SyncSlSites: {reply.Status} {reply.ErrorMessage}");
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
