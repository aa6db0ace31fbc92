using System.Collections.Generic;
using Zenralix.Implementations.Components.HashedLists.Standard;
using Zenralix.Implementations.Components.SlSites.Standard.Models.Beans;
using Zenralix.Interfaces.Components.SlSites.Controllers;
using Zenralix.Interfaces.Components.SlSites.Models;
using Zenralix.Interfaces.Components.Network;
using Zenralix.Interfaces.Components.Network.Parser;
using Zenralix.Interfaces.Components.Network.Reply;
using Zenralix.Interfaces.Components.Network.RequestParams;

namespace Zenralix.Implementations.Components.SlSites.Standard.Controllers;

/// <summary>
/// The server's site list (the places events are done at), synced through sites/hash and sites.
/// </summary>
public class SlSiteControllerStandard : HashedListControllerStandard<SlSite, SlSiteStandard>, ISlSiteController
{
    private readonly ISlSiteModel _model;

    public SlSiteControllerStandard(
        ISlSiteModel model,
        INetManager netManager,
        IRequestParamsData requestParamsData,
        IParserFactory parserFactory) : base("sites", netManager, requestParamsData, parserFactory)
    {
        _model = model;
    }

    protected override string StoredHash => _model.Hash;

    /// <summary>
    /// Reads every stored site just to count them.
    /// </summary>
    protected override bool HasStoredItems => _model.GetSlSites().Count > 0;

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
    /// Returns without waiting for the sync.
    /// </summary>
    public void SyncSlSites() => SyncInBackground();

    /// <summary>
    /// Null when the reply carries no hash.
    /// </summary>
    protected override string ParseHash(IReply reply) => reply.GetParsData<SlSiteHash>()?.Hash;

    /// <summary>
    /// The list is written before the hash. If writing the list throws, the old hash stays and the
    /// next sync downloads again.
    /// </summary>
    protected override void Store(IList<SlSite> items, string hash)
    {
        _model.SetSlSites(items);
        _model.Hash = hash;
    }
}
