/*
 * Persists events in an SQLite table through IDbManager. Each EventStandard is turned into a flat
 * EventDto row: nested objects and the state become JSON strings, and dates become tick counts.
 * Reading reverses this and rebuilds EventStandard objects from the rows. Rows fall into two
 * groups by the IsBucket flag, which Insert sets and the bucket, today and clear queries filter
 * on. Every public method takes the same instance lock, so calls on one DAO run one at a time; the
 * private helpers rely on their callers holding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Events.Models;
using Zenralix.Interfaces.Components.Events.Models.Dao;
using Zenralix.Interfaces.Components.TimeProviders;
using Zenralix.Interfaces.Components.Logger;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Events.Standard.Models.Dao;

public class EventDaoSqLiteNet : IEventDao
{
    private const string TableName = "EventsTable";
    
    /// <summary>
    /// The single parameter is the IsBucket flag. The delete query below takes it too, so
    /// ClearEventsBucket and ClearEvents differ only in passing true or false.
    /// </summary>
    private const string SqlRequestForEventsBucket = "SELECT * FROM EventsTable WHERE IsBucket = ?";
    private const string SqlRequestForDeleteEventsGroup = "DELETE FROM EventsTable WHERE IsBucket = ?";
    /// <summary>
    /// Parameters are IsBucket, then start and end as DateTime tick counts, matching how EventDto
    /// stores StartDate; SQL BETWEEN includes both ends.
    /// </summary>
    private const string SqlRequestForEvents =
        "SELECT * FROM EventsTable WHERE IsBucket = ? " +
        "AND StartDate BETWEEN ? AND ?";
    /// <summary>
    /// Called with 0, so only negative ids are considered; with MIN(Id), SQLite returns the other
    /// columns from the row holding the smallest id.
    /// </summary>
    private const string SqlRequestForMinId = "SELECT *, MIN(Id) FROM EventsTable WHERE Id < ?";
    
    /// <summary>
    /// State is stored as a JSON string, so the parameter must be serialized the same way EventDto
    /// does it for the text comparison to match.
    /// </summary>
    private const string SqlRequestForOfflineSendEvents =
        "SELECT * FROM EventsTable WHERE State = ?";
    
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<EventDaoSqLiteNet>();
    
    private readonly IDbManager _dbManager;
    private readonly IServerTimeProviderReadOnly _serverTimeProvider;
    private readonly object _locker = new();

    public EventDaoSqLiteNet(IDbManager dbManager, IServerTimeProviderReadOnly serverTimeProvider)
    {
        _dbManager = dbManager;
        _serverTimeProvider = serverTimeProvider;
    }
    
    public void Insert(Event data, bool isBucket)
    {
        lock (_locker)
        {
            // The as-cast yields null for any Event that is not an EventStandard, and the EventDto
            // constructor reads the members of what it receives, so only EventStandard instances
            // can be inserted.
            var eventDto = new EventDto(data as EventStandard)
            {
                IsBucket = isBucket,
            };
                
            _dbManager.Insert(eventDto);
        }
    }

    public IList<Event> GetSendOfflineEvents()
    {
        lock (_locker)
        {
            // Complete serialized with Formatting.None gives the same text that EventDto writes
            // into the State column.
            return GetList(SqlRequestForOfflineSendEvents,
                JsonConvert.SerializeObject(Event.States.Complete, Formatting.None)) ;
        }
    }

    public Event Get(int id)
    {
        lock (_locker)
        {
            try
            {
                var dto = _dbManager.Get<EventDto>(id);
                return new EventStandard(_serverTimeProvider, dto);
            }
            catch (Exception e)
            {
                // Any exception from the lookup or from rebuilding the event is logged and
                // replaced by KeyNotFoundException, so callers handle a single exception type.
                Logger.Debug(e.Message + " " + e.StackTrace, e);
                
                throw new KeyNotFoundException();
            }
        }
    }

    public int GetMinNegativeIdOrDefault()
    {
        lock (_locker)
        {
            // Yields the smallest negative id; -1 when the query returns null, no rows or a null
            // first row.
            return _dbManager
                .Query<EventDto>(SqlRequestForMinId, 0)?
                .FirstOrDefault()?.Id ?? -1;
        }
    }

    public void Remove(int id)
    {
        lock (_locker)
        {
            _dbManager.Remove<EventDto>(id);
        }
    }

    public IList<Event> GetEventsBucket()
    {
        lock (_locker)
        {
            return GetList(SqlRequestForEventsBucket, true);
        }
    }

    public IList<Event> GetEventsToday()
    {
        lock (_locker)
        {
            // Example: at 15:30 the range runs from today's midnight to tomorrow's midnight in
            // ticks, both ends included, for non-bucket rows only.
            var dateStart = _serverTimeProvider.CurrentTime;
            var dateEnd = _serverTimeProvider.CurrentTime.AddDays(1);
        
            object[] args =
            {
                false,
            
                dateStart.Date.Ticks,
                dateEnd.Date.Ticks,
            };
        
            return GetList(SqlRequestForEvents, args);
        }
    }
    
    public void ClearEventsBucket()
    {
        lock (_locker)
        {
            // Removes every row with IsBucket true; ClearEvents removes the false group and
            // ClearTable removes both.
            RemoveGroup(SqlRequestForDeleteEventsGroup, true);
        }
    }

    public void ClearEvents()
    {
        lock (_locker)
        {
            RemoveGroup(SqlRequestForDeleteEventsGroup, false);
        }
    }

    public void ClearTable()
    {
        lock (_locker)
        {
            _dbManager.ClearTable<EventDto>();
        }
    }

    /// <summary>
    /// Executes query in SQLite
    /// </summary>
    private IList<Event> GetList(string query, params object[] args)
    {
        // Failures in the query or the conversion are logged and swallowed. The caller gets
        // whatever was added, an empty list if the query itself threw, and never null.
        var events = new List<Event>();
        
        try
        {
            IList<EventDto> eventsDto = _dbManager.Query<EventDto>(query, args);
            
            events.AddRange(eventsDto.Select(dto => 
                new EventStandard(_serverTimeProvider, dto)));
        }
        catch (Exception e)
        {
            Logger.Debug(e.Message + " " + e.StackTrace, e);
        }
    
        return events;
    }

    private void RemoveGroup(string query, params object[] args)
    {
        // The DELETE runs through Query, and its empty result is discarded.
        _dbManager.Query<EventDto>(query, args);
    }
}

[Table("EventsTable")]
public class EventDto
{
    [PrimaryKey]
    [Unique]
    [Indexed(Name = "Id", Unique = true)]
    public int Id { get; set; }
    
    /// <summary>
    /// Not filled by the EventStandard constructor; Insert sets it afterwards.
    /// </summary>
    public bool IsBucket { get; set; }
    public string Activity { get; set; }
    public string Name { get; set; }
    public string Site { get; set; }
    public string Hash { get; set; }
    public bool CanPartial { get; set; }
    public bool Closed { get; set; }
    public string CompilationHead { get; set; }
    public string CompleteEventFillPoint { get; set; }
    public long StartFromDate { get; set; }
    public long StartDate { get; set; }
    public long DueDate { get; set; }
    public long EndDate { get; set; }
    public int FieldCount { get; set; }
    public int FieldFilled { get; set; }
    public int MandatoryCount { get; set; }
    public int MandatoryFilled { get; set; }
    public int Priority { get; set; }
    public string WrongLocation { get; set; }
    public string State { get; set; }
    public string Dynamic { get; set; }
    public string Report { get; set; }
    
    /// <summary>
    /// Parameterless constructor lets the ORM create an instance for each row it reads.
    /// </summary>
    public EventDto()
    {
        
    }
    
    public EventDto(EventStandard data)
    {
        Id = data.Id;
        Activity = JsonConvert.SerializeObject(data.Activity, Formatting.None);
        CanPartial = data.CanPartial;
        Closed = data.Closed;
        CompilationHead = JsonConvert.SerializeObject(data.CompilationHead, Formatting.None);
        CompleteEventFillPoint = JsonConvert.SerializeObject(data.CompleteEventFillPoint, Formatting.None);
        DueDate = data.DueDate.Ticks;
        // data.Dynamic is the local map built by SaveFlexToDynamic. On reading, EventStandard's
        // DTO constructor loads this column as its server-side list, which SetContent then applies
        // to the content tree.
        Dynamic = JsonConvert.SerializeObject(data.Dynamic, Formatting.None);
        EndDate = data.EndDate.Ticks;
        FieldCount = data.FieldCount;
        FieldFilled = data.FieldFilled;
        Hash = data.Hash;
        MandatoryCount = data.MandatoryCount;
        MandatoryFilled = data.MandatoryFilled;
        Name = data.Name;
        Priority = data.Priority;
        Report = JsonConvert.SerializeObject(data.Report, Formatting.None);
        Site = JsonConvert.SerializeObject(data.Site, Formatting.None);
        StartDate = data.StartDate.Ticks;
        StartFromDate = data.StartFromDate.Ticks;
        WrongLocation = JsonConvert.SerializeObject(data.WrongLocation, Formatting.None);
        State = JsonConvert.SerializeObject(data.State, Formatting.None);
    }
}
