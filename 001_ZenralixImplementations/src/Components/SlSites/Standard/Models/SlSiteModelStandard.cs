using System.Collections.Generic;
using Zenralix.Interfaces.Components.SlSites.Models;
using Zenralix.Interfaces.Components.SlSites.Models.Dao;

namespace Zenralix.Implementations.Components.SlSites.Standard.Models;

/// <summary>
/// The server's site list in the database, with its hash in the settings.
/// </summary>
public class SlSiteModelStandard : ISlSiteModel
{
    private readonly ISlSiteDao _dao;
    private readonly ISlSiteConfig _config;
    /// <summary>
    /// A single lock, so readers never see the table between the clear and the refill.
    /// </summary>
    private readonly object _locker = new();

    public SlSiteModelStandard(ISlSiteDao dao, ISlSiteConfig config)
    {
        _dao = dao;
        _config = config;
    }

    public string Hash
    {
        get => _config.SlSiteHash;
        set => _config.SlSiteHash = value;
    }

    public IList<SlSite> GetSlSites()
    {
        lock (_locker)
        {
            return _dao.GetList();
        }
    }

    public void SetSlSites(IList<SlSite> slSite)
    {
        lock (_locker)
        {
            // Replaces rather than merges, so a site missing from the new list is gone. An
            // exception midway leaves a partial table.
            _dao.ClearTable();
            foreach (var site in slSite)
            {
                _dao.Insert(site);
            }
        }
    }

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public SlSite GetSlSiteBy(int siteId)
    {
        lock (_locker)
        {
            return _dao.Get(siteId);
        }
    }
}
