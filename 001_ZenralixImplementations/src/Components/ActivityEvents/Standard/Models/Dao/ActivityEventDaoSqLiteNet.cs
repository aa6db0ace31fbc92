using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using Zenralix.Implementations.Components.ActivityEvents.Standard.Models.Beans;
using Zenralix.Interfaces.Components.ActivityEvents.Models;
using Zenralix.Interfaces.Components.ActivityEvents.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.ActivityEvents.Standard.Models.Dao;

/// <summary>
/// The server's activity list. It is kept for the whole host, like the activities hash it goes
/// with.
/// </summary>
public class ActivityEventDaoSqLiteNet : IActivityEventDao
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<ActivityEventDaoSqLiteNet>();

    private readonly IDbManager _dbManager;

    public ActivityEventDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void Insert(ActivityEvent data)
    {
        _dbManager.Insert(new ActivityEventDto(data));
    }

    /// <summary>
    /// Null for an unknown id.
    /// </summary>
    public ActivityEvent Get(int id)
    {
        // Unlike GetList, a failing read here is not caught.
        var dto = _dbManager.Get<ActivityEventDto>(id);
        return dto == null ? null : new ActivityEventStandard(dto);
    }

    public IList<ActivityEvent> GetList()
    {
        try
        {
            // The cast makes the list an IList of ActivityEvent rather than of
            // ActivityEventStandard.
            return _dbManager.GetList<ActivityEventDto>().Select(dto => (ActivityEvent)new ActivityEventStandard(dto)).ToList();
        }
        catch (Exception e)
        {
            // A failed read gives an empty list, not an exception. Through the model, the
            // controller's HasStoredItems then reads it as nothing stored.
            Logger.Error($"GetList throw {e.Message} {e.StackTrace}", e);
            return new List<ActivityEvent>();
        }
    }

    /// <summary>
    /// The stored list as the table holds it.
    /// </summary>
    public IList<ActivityEvent> GetActivityEventsOffline()
    {
        return GetList();
    }

    public void ClearTable()
    {
        _dbManager.ClearTable<ActivityEventDto>();
    }
}

[Table("ActivityEventsTable")]
public class ActivityEventDto
{
    /// <summary>
    /// The server's id is the key. A second insert of the same id fails, so SetActivityEvents
    /// clears the table before inserting.
    /// </summary>
    [PrimaryKey]
    public int Id { get; set; }

    public int TableId { get; set; }
    public bool CanPartial { get; set; }
    public bool RequiredSite { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// JSON text of the compilation head {id, hash}.
    /// </summary>
    public string Compilation { get; set; }
    public long DefaultDuration { get; set; }
    public bool CanCreate { get; set; }
    public bool NaAvailable { get; set; }
    public bool SkipAvailable { get; set; }

    public ActivityEventDto()
    {
    }

    public ActivityEventDto(ActivityEvent data)
    {
        Id = data.Id;
        TableId = data.TableId;
        CanPartial = data.CanPartial;
        RequiredSite = data.RequiredSite;
        Name = data.Name;
        // A null compilation is stored as the text null.
        Compilation = JsonConvert.SerializeObject(data.Compilation, Formatting.None);
        DefaultDuration = data.DefaultDuration;
        CanCreate = data.CanCreate;
        NaAvailable = data.NaAvailable;
        SkipAvailable = data.SkipAvailable;
    }
}
