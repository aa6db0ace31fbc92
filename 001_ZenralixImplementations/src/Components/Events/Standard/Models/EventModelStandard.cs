/*
 * Keeps two in-memory caches of events, today's events and a "bucket" of events, each mirrored to
 * a DAO store, and enriches entries with activity, site and compiled content from the injected
 * models. The constructor loads the bucket and then today's events from the DAO. SetEvents and
 * SetEventsToBucket replace a cache wholesale by clearing both the dictionary and the store and
 * then re-adding every entry. Offline events get negative ids from GetNextOfflineId and are
 * renumbered by MergeEvent once an online id is known. Several mutating paths take the static
 * Locker, which is shared by every instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.ActivityEvents.Models;
using Zenralix.Interfaces.Components.Compilations.Models;
using Zenralix.Interfaces.Components.Events.Models;
using Zenralix.Interfaces.Components.Events.Models.Dao;
using Zenralix.Interfaces.Components.SlSites.Models;
using Zenralix.Interfaces.Components.Logger;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Events.Standard.Models;

public class EventModelStandard : IEventModel
{
    private readonly ICompilationModel _compilationModel;
    private readonly IActivityEventModel _activityEventModel;
    private readonly ISlSiteModel _siteModel;
    /// <summary>
    /// Today's events keyed by event id; negative ids mark events created offline.
    /// </summary>
    protected ConcurrentDictionary<int, EventStandard> _events;
    private ConcurrentDictionary<int, EventStandard> _eventsBucket;
    private readonly IEventDao _dao;
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<EventModelStandard>();
    /// <summary>
    /// Static, so one lock serialises all instances; Monitor is reentrant, so nested locks taken on
    /// the same thread (for example BuildContentOfEvent inside GetEventsToday) do not deadlock.
    /// </summary>
    private static readonly object Locker = new();

    public EventModelStandard(
        ICompilationModel compilationModel,
        IActivityEventModel activityEventModel,
        ISlSiteModel siteModel,
        IEventDao dao)
    {
        _compilationModel = compilationModel;
        _activityEventModel = activityEventModel;
        _siteModel = siteModel;
        _dao = dao;
        InitializeBucket();
        InitializeEventsToday();
    }

    private void InitializeBucket()
    {
        _eventsBucket = new ConcurrentDictionary<int, EventStandard>();

        foreach (var entry in _dao.GetEventsBucket())
        {
            FillByExternalData(entry);
            // TryAdd keeps the first entry when the DAO returns duplicate ids.
            _eventsBucket.TryAdd(entry.Id, entry as EventStandard);
        }
    }

    private void InitializeEventsToday()
    {
        _events = new ConcurrentDictionary<int, EventStandard>();

        foreach (var entry in _dao.GetEventsToday())
        {
            // The dictionary starts empty, so each lookup in NeedUpdateModelDictionary misses,
            // logs the missing key and returns true, and every loaded event gets its content built
            // and is stored.
            AddEvent(entry);
        }
    }

    public IList<Event> GetSendOfflineEvents()
    {
        lock (Locker)
        {
            var items = _dao.GetSendOfflineEvents();
            // The cast requires the DAO to return EventStandard instances.
            foreach (var item in items) BuildContentOfEvent((EventStandard)item);

            return items;
        }
    }

    public IList<Event> GetEventsBucketBy(DateTime? date, int? siteId)
    {
        var events = _eventsBucket.Values.ToList().Cast<Event>().ToList();
        if (siteId != null)
            events = events.Where(x => x.Site.id == siteId).ToList();

        if (date != null)
            events = events.Where(x =>
                x.DueDate.Year == date.Value.Year && x.DueDate.Month == date.Value.Month).ToList();

        return events;
    }

    public IList<Event> GetEventsToday()
    {
        lock (Locker)
        {
            // ToList takes a snapshot, so content is built without enumerating the live
            // dictionary; the returned list is taken after the lock is released.
            foreach (var eventEntry in _events.Values.ToList()) BuildContentOfEvent(eventEntry);
        }

        return _events.Values.ToList().Cast<Event>().ToList();
    }

    public void SetEvents(IList<Event> events)
    {
        lock (Locker)
        {
            var eventsModelVolatile = new List<Event>();

            foreach (var entry in events)
                try
                {
                    // The cached instance, which already has built content and location
                    // attributes, is kept only when both the event hash and the compilation hash
                    // match. An id missing from the cache throws KeyNotFoundException, which lands
                    // in the catch and takes the incoming entry.
                    if (_events[entry.Id].Hash.Equals(entry.Hash) &&
                        _events[entry.Id].CompilationHead.hash.Equals(entry.CompilationHead.hash))
                        eventsModelVolatile.Add(_events[entry.Id]);
                    else
                        eventsModelVolatile.Add(entry);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message + " " + ex.StackTrace, ex);
                    Logger.Error($"eventId=[{entry.Id}], " +
                                 $"_events=[{JsonConvert.SerializeObject(_events, Formatting.None)}]");
                    eventsModelVolatile.Add(entry);
                }

            // Offline events are kept across a refresh even when the incoming list omits them.
            eventsModelVolatile.AddRange(_events.Values.Where(x => x.Id < 0).ToList());

            // Because the cache is emptied first, each AddEvent below treats its entry as new and
            // rebuilds its content.
            _events.Clear();
            _dao.ClearEvents();
            foreach (var eventEntry in eventsModelVolatile)
            {
                AddEvent(eventEntry);
                _dao.Insert(eventEntry);
            }
        }
    }

    public void AddEvent(Event entry)
    {
        lock (Locker)
        {
            AddEventStandard(entry as EventStandard);
        }
    }

    public void SetEventsToBucket(IList<Event> events)
    {
        lock (Locker)
        {
            _eventsBucket.Clear();
            _dao.ClearEventsBucket();
            foreach (var entry in events)
            {
                FillByExternalData(entry);
                _eventsBucket.TryAdd(entry.Id, entry as EventStandard);
                // Bucket entries are stored with the true flag, unlike today's events.
                _dao.Insert(entry, true);
            }
        }
    }

    public void SaveEvent(int id)
    {
        try
        {
            // An unknown id throws here and is only logged, so nothing is persisted.
            _events[id].SaveFlexToDynamic();
            _dao.Insert(_events[id]);
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
            Logger.Error($"eventId=[{id}], " +
                         $"_events=[{JsonConvert.SerializeObject(_events, Formatting.None)}]");
        }
    }

    public void SetLocationAttribute(int eventId, object completeEventFillPoint, object wrongLocation)
    {
        try
        {
            _events[eventId].SetCompleteEventFillPoint(completeEventFillPoint);
            _events[eventId].SetWrongLocation(wrongLocation);
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
            Logger.Error($"eventId=[{eventId}], " +
                         $"_events=[{JsonConvert.SerializeObject(_events, Formatting.None)}]");
        }
    }

    public void RemoveEventBy(int eventId)
    {
        // Not locked; the entry leaves both the cache and the store.
        _events.TryRemove(eventId, out _);
        _dao.Remove(eventId);
    }

    public int GetNextOfflineId()
    {
        var minOfflineId = _dao.GetMinNegativeIdOrDefault();

        // For example, a smallest stored id of -3 yields -4, so offline ids keep decreasing.
        return minOfflineId - 1;
    }

    public void MergeEvent(int idOfflineEvent, Event onlineEvent)
    {
        try
        {
            var eventEntry = _events[idOfflineEvent];
            // The id is changed on the cached object before removal, so the removal must use
            // idOfflineEvent and not eventEntry.Id.
            eventEntry.SetId(onlineEvent.Id);
            eventEntry.SetHash(onlineEvent.Hash);
            RemoveEventBy(idOfflineEvent);
            // If the online id is already cached with equal hashes, AddEvent leaves that entry in
            // place and SaveEvent persists it instead of the renumbered one.
            AddEvent(eventEntry);
            SaveEvent(eventEntry.Id);
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
            Logger.Error($"eventId=[{idOfflineEvent}], " +
                         $"_events=[{JsonConvert.SerializeObject(_events, Formatting.None)}]");
        }
    }

    private void BuildContentOfEvent(EventStandard eventEntry)
    {
        var content = _compilationModel.Build(eventEntry.CompilationHead.id);
        // An empty build result leaves any existing content untouched.
        if (content.Count == 0) return;

        // Skips rebuilding when the item count matches and the event's compilation hash equals the
        // current compilation hash.
        if (eventEntry.Content != null && eventEntry.Content.Count == content.Count &&
            eventEntry.CompilationHead.hash.Equals(_compilationModel.GetCompilationBy(eventEntry.CompilationHead.id).Hash))
            return;

        lock (Locker)
        {
            eventEntry.SetContent(content);
        }
    }

    private void FillByExternalData(Event slEvent)
    {
        // Events that are not EventStandard are left as they are.
        if (slEvent is not EventStandard eventEntry) return;

        if (slEvent.Activity != null)
        {
            eventEntry.SetActivityEvent(_activityEventModel.GetActivityEventBy(slEvent.Activity.id));
            // The site is only looked up when an activity is present and the site id is positive.
            if (slEvent.Site != null && slEvent.Site.id > 0)
                eventEntry.SetSlSite(_siteModel.GetSlSiteBy(slEvent.Site.id));
        }
    }

    private void AddEventStandard(EventStandard entry)
    {
        FillByExternalData(entry);
        if (NeedUpdateModelDictionary(entry))
        {
            BuildContentOfEvent(entry);
            UpdateModelDictionaryByNewEventEntry(entry);
        }
    }

    private bool NeedUpdateModelDictionary(EventStandard entry)
    {
        try
        {
            var value = _events[entry.Id];
            // True when either the event hash or the compilation hash differs from the cached one.
            return !value.Hash.Equals(entry.Hash) || !value.CompilationHead.hash.Equals(entry.CompilationHead.hash);
        }
        catch (KeyNotFoundException e)
        {
            Logger.Error(e.Message + " " + e.StackTrace, e);
            Logger.Error($"eventId=[{entry.Id}], " +
                         $"_events=[{JsonConvert.SerializeObject(_events, Formatting.None)}]");
            // A missing id counts as needing an update, so new events are always added.
            return true;
        }
    }

    private void UpdateModelDictionaryByNewEventEntry(EventStandard entry)
    {
        try
        {
            // The indexer replaces any existing entry under this id with the new one.
            _events[entry.Id] = entry;
        }
        catch (ArgumentException e)
        {
            Logger.Error($"TryAdd entry.Id = {entry.Id} throw {e.Message} {e.StackTrace}", e);
            // As a fallback, the entry is removed and then re-added under the same id.
            _events.TryRemove(entry.Id, out _);
            _events.TryAdd(entry.Id, entry);
        }
    }
}
