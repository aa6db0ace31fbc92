using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using Zenralix.Implementations.Components.SlSites.Standard.Models.Beans;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.SlSites.Models;
using Zenralix.Interfaces.Components.SlSites.Models.Dao;

namespace Zenralix.Implementations.Components.SlSites.Standard.Models.Dao;

/// <summary>
/// The server's site list. It is kept for the whole host, like the sites hash it goes with.
/// </summary>
public class SlSiteDaoSqLiteNet : ISlSiteDao
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<SlSiteDaoSqLiteNet>();

    private readonly IDbManager _dbManager;

    public SlSiteDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void Insert(SlSite data)
    {
        _dbManager.Insert(new SlSiteDto(data));
    }

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public SlSite Get(int id)
    {
        var dto = _dbManager.Get<SlSiteDto>(id);
        // An unknown id gives null rather than an exception.
        return dto == null ? null : new SlSiteStandard(dto);
    }

    public IList<SlSite> GetList()
    {
        try
        {
            // Any failure in reading or converting is logged and gives an empty list. Callers
            // cannot tell it from an empty table.
            return _dbManager.GetList<SlSiteDto>().Select(dto => (SlSite)new SlSiteStandard(dto)).ToList();
        }
        catch (Exception e)
        {
            Logger.Error($"GetList throw {e.Message} {e.StackTrace}", e);
            return new List<SlSite>();
        }
    }

    public void ClearTable()
    {
        _dbManager.ClearTable<SlSiteDto>();
    }
}

[Table("SlSitesTable")]
public class SlSiteDto
{
    /// <summary>
    /// The table holds one row per site id.
    /// </summary>
    [PrimaryKey]
    public int Id { get; set; }

    public int TableId { get; set; }
    public string Name { get; set; }
    public string Info { get; set; }

    /// <summary>
    /// JSON text of the site's gps point {cgi, lat, long}.
    /// </summary>
    public string LocationPoint { get; set; }
    public bool Mobile { get; set; }

    /// <summary>
    /// SQLite-net needs a parameterless constructor to build rows it reads.
    /// </summary>
    public SlSiteDto()
    {
    }

    public SlSiteDto(SlSite data)
    {
        Id = data.Id;
        TableId = data.TableId;
        Name = data.Name;
        Info = data.Info;
        // A null point is stored as the text "null".
        LocationPoint = JsonConvert.SerializeObject(data.LocationPoint, Formatting.None);
        Mobile = data.Mobile;
    }
}
