/*
 * Represents one event whose form is a tree of FlexBase items, with folders holding nested items,
 * and moves field values between that tree and a flat dictionary of FlexDynamic keyed by dotted
 * paths. SaveFlexToDynamic walks the tree into the dictionary, and Dynamic exposes it for storage.
 * After a stored row or server data is loaded, SetContent attaches a new tree and writes the saved
 * values back into it. Dates are kept both as DateTime fields and as strings, and the public date
 * getters read the strings. The counters are recomputed from the tree on every read, and the
 * nested builder fills the inherited fields of a fresh instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Zenralix.Implementations.Components.Events.Standard.Models.Dao;
using Zenralix.Interfaces.Components.ActivityEvents.Models;
using Zenralix.Interfaces.Components.Beans;
using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Zenralix.Interfaces.Components.Events.Models;
using Zenralix.Interfaces.Components.Events.Models.Dao;
using Zenralix.Interfaces.Components.TimeProviders;
using Newtonsoft.Json;
using Logger = Zenralix.Interfaces.Components.Logger.LoggerFactoryWrapper;
using Zenralix.Interfaces.Components.SlSites.Models;
using Newtonsoft.Json.Linq;
using Event = Zenralix.Interfaces.Components.Events.Models.Event;

namespace Zenralix.Implementations.Components.Events.Standard.Models;

[DataContract]
public class EventStandard : Event
{
    /// <summary>
    /// Site id used until a builder or stored row supplies a real one.
    /// </summary>
    private const int EmptySiteId = -1;
    private static readonly Zenralix.Interfaces.Components.Logger.IAppLogger Logger = Zenralix.Interfaces.Components.Logger.LoggerFactoryWrapper.GetLogger<EventStandard>();

    /// <summary>
    /// Flat map from dotted path to saved value, for example "A.B" for field B inside folder A;
    /// filled by SetContent and SaveFlexToDynamic, read by Dynamic.
    /// </summary>
    private Dictionary<string, FlexDynamic> _dynamicLocalParameters;

    private ActivityEvent _activityEvent;
    private SlSite _slSite;

    private readonly IServerTimeProviderReadOnly _serverTimeProvider;

    public EventStandard()
    {
        InitializeEmptySite();
    }

    public EventStandard(IServerTimeProviderReadOnly serverTimeProvider)
    {
        _serverTimeProvider = serverTimeProvider;
        InitializeEmptySite();
    }

    /// <summary>
    /// Rebuilds an event from a stored row. The counters, Name and CanPartial are not restored: the
    /// counters derive from Content, and Name and CanPartial stay empty or false until
    /// SetActivityEvent is called.
    /// </summary>
    public EventStandard(IServerTimeProviderReadOnly serverTimeProvider, EventDto dto)
    {
        _serverTimeProvider = serverTimeProvider;
        _id = dto.Id;
        _activity = JsonConvert.DeserializeObject<ActivityEventData>(dto.Activity);
        _closed = dto.Closed;
        _compilationHead = JsonConvert.DeserializeObject<CompilationOrderData>(dto.CompilationHead);
        _completeEventFillPoint = JsonConvert.DeserializeObject<object>(dto.CompleteEventFillPoint);
        // new DateTime().AddTicks gives back the stored value with Unspecified kind. Its default
        // ToString uses the current culture and drops fractional seconds, so the getter returns
        // the time truncated to whole seconds.
        _dueDate = new DateTime().AddTicks(dto.DueDate);
        _dueDateStr = _dueDate.ToString();
        // The row's Dynamic column holds the local values saved earlier; here they become the
        // server list, which SetContent copies into the local map.
        _dynamicParameters = JsonConvert.DeserializeObject<List<FlexDynamic>>(dto.Dynamic);
        _endDate = new DateTime().AddTicks(dto.EndDate);
        _endDateStr = _endDate.ToString();
        _hash = dto.Hash;
        _priority = dto.Priority;
        _report = JsonConvert.DeserializeObject<ReportData>(dto.Report);
        _site = JsonConvert.DeserializeObject<SiteData>(dto.Site);
        _startDate = new DateTime().AddTicks(dto.StartDate);
        _startDateStr = _startDate.ToString();
        _startFromDate = new DateTime().AddTicks(dto.StartFromDate);
        _startFromDateStr = _startFromDate.ToString();
        // State was stored as JSON, so it is deserialized rather than parsed.
        _state = JsonConvert.DeserializeObject<States>(dto.State);
    }

    private void InitializeEmptySite()
    {
        _site = new SiteData { id = EmptySiteId };
    }

    /// <summary>
    /// Parsed from the string on every read instead of taken from _startDate. A null or unparsable
    /// string is logged and replaced by the server's current time, or by the machine clock when the
    /// event was built without a time provider; the other three date getters follow the same
    /// pattern.
    /// </summary>
    public override DateTime StartDate
    {
        get
        {
            try
            {
                return DateTime.Parse(_startDateStr);
            }
            catch (ArgumentNullException ex)
            {
                Logger.Error($"_startDateStr = {_startDateStr} " +
                             $"throw {ex.Message} {ex.StackTrace}", ex);
                return _serverTimeProvider?.CurrentTime ?? DateTime.Now;
            }
            catch (FormatException ex)
            {
                Logger.Error($"_startDateStr = {_startDateStr} " +
                             $"throw {ex.Message} {ex.StackTrace}", ex);
                return _serverTimeProvider?.CurrentTime ?? DateTime.Now;
            }
        }
    }

    public override DateTime EndDate
    {
        get
        {
            try
            {
                return DateTime.Parse(_endDateStr);
            }
            catch (ArgumentNullException ex)
            {
                Logger.Error($"_endDateStr = {_endDateStr} " +
                             $"throw {ex.Message} {ex.StackTrace}", ex);
                return _serverTimeProvider?.CurrentTime ?? DateTime.Now;
            }
            catch (FormatException ex)
            {
                Logger.Error($"_endDateStr = {_endDateStr} " +
                             $"throw {ex.Message} {ex.StackTrace}", ex);
                return _serverTimeProvider?.CurrentTime ?? DateTime.Now;
            }
        }
    }

    public override DateTime DueDate
    {
        get
        {
            try
            {
                return DateTime.Parse(_dueDateStr);
            }
            catch (ArgumentNullException ex)
            {
                Logger.Error($"_dueDateStr = {_dueDateStr} " +
                             $"throw {ex.Message} {ex.StackTrace}", ex);
                return _serverTimeProvider?.CurrentTime ?? DateTime.Now;
            }
            catch (FormatException ex)
            {
                Logger.Error($"_dueDateStr = {_dueDateStr} " +
                             $"throw {ex.Message} {ex.StackTrace}", ex);
                return _serverTimeProvider?.CurrentTime ?? DateTime.Now;
            }
        }
    }

    public override DateTime StartFromDate
    {
        get
        {
            try
            {
                return DateTime.Parse(_startFromDateStr);
            }
            catch (ArgumentNullException ex)
            {
                Logger.Error($"_dueDateStr = {_startFromDateStr} " +
                             $"throw {ex.Message} {ex.StackTrace}", ex);
                return _serverTimeProvider?.CurrentTime ?? DateTime.Now;
            }
            catch (FormatException ex)
            {
                Logger.Error("_dueDateStr = " + _startFromDateStr + " " + ex.StackTrace, ex);
                return _serverTimeProvider?.CurrentTime ?? DateTime.Now;
            }
        }
    }

    /// <summary>
    /// Created on first read, so Content is never null.
    /// </summary>
    public override List<FlexBase> Content => _content ?? (_content = new List<FlexBase>());
    
    /// <summary>
    /// Empty until SetActivityEvent is called; SiteName likewise stays empty until SetSlSite.
    /// </summary>
    public override string Name => _activityEvent == null ? string.Empty : _activityEvent.Name;
        
    public override string SiteName => _slSite == null ? string.Empty : _slSite.Name;
    public override bool CanPartial => _activityEvent != null && _activityEvent.CanPartial;
    /// <summary>
    /// A folder contributes its own recursive total. Example: one mandatory field, one optional
    /// field and a folder reporting 2 give 3.
    /// </summary>
    public override int MandatoryCount
    {
        get
        {
            var mandatoryCount = 0;
            foreach (var flex in Content)
            {
                if (flex.GetFlexType() == FlexType.Folder)
                {
                    mandatoryCount += (flex as FlexFolder)?.MandatoryCount ?? 0;
                }
                else if (flex.Mandatory)
                {
                    mandatoryCount ++;
                }
            }

            return mandatoryCount;
        }
    }

    /// <summary>
    /// Same walk as MandatoryCount, but only mandatory leaves that are not empty are counted.
    /// </summary>
    public override int MandatoryFilled
    {
        get
        {
            var mandatoryFilled = 0;
            foreach (var flex in Content)
            {
                if (flex.GetFlexType() == FlexType.Folder)
                {
                    mandatoryFilled += (flex as FlexFolder)?.MandatoryFilled ?? 0;
                }
                else if (flex.Mandatory && !flex.IsEmpty())
                {
                    mandatoryFilled ++;
                }
            }

            return mandatoryFilled;
        }
    }

    /// <summary>
    /// Every non-folder item counts, mandatory or not.
    /// </summary>
    public override int FieldCount
    {
        get
        {
            var fieldCount = 0;
            foreach (var flex in Content)
            {
                if (flex.GetFlexType() == FlexType.Folder)
                {
                    fieldCount += (flex as FlexFolder)?.FieldCount ?? 0;
                }
                else
                {
                    fieldCount ++;
                }
            }

            return fieldCount;
        }
    }

    public override int FieldFilled
    {
        get
        {
            var fieldFilled = 0;
            foreach (var flex in Content)
            {
                if (flex.GetFlexType() == FlexType.Folder)
                {
                    fieldFilled += (flex as FlexFolder)?.FieldFilled ?? 0;
                }
                else if (!flex.IsEmpty())
                {
                    fieldFilled ++;
                }
            }

            return fieldFilled;
        }
    }

    /// <summary>
    /// Write-only: true moves the state to Start, while false leaves the state unchanged.
    /// </summary>
    public override bool StartEdit
    {
        set
        {
            if (value)
            {
                _state = States.Start;
            }
        }
    }
    
    /// <summary>
    /// Builds a new list from the local map on each read, so changes to the returned list do not
    /// reach the map.
    /// </summary>
    public List<FlexDynamic> Dynamic => 
        (_dynamicLocalParameters ??
         (_dynamicLocalParameters = new Dictionary<string, FlexDynamic>()))
        .Values.ToList();

    /// <summary>
    /// Reading this assigns an empty list when none exists, after which ExistServerDynamic reports
    /// true but there is nothing to copy.
    /// </summary>
    public List<FlexDynamic> DynamicFromServer =>
        _dynamicParameters ?? (_dynamicParameters = new List<FlexDynamic>());
    
    public void SetId(int id)
    {
        _id = id;
    }

    public void SetHash(string hash)
    {
        _hash = hash;
    }

    /// <summary>
    /// The order matters: the map must exist before server values are copied, and values are copied
    /// before being pushed into the new tree. The map is not cleared first, so earlier local
    /// entries stay unless a server entry with the same path replaces them.
    /// </summary>
    public void SetContent(List<FlexBase> content)
    {
        ReplaceContentByNew(content);
        InitLocalDynamics();
        
        if (ExistServerDynamic())
        {
            FillLocalDynamicFromServer();
        }
        
        FillContentByValueFromDynamic(_content);
    }

    public void SetActivityEvent(ActivityEvent activityEvent)
    {
        _activityEvent = activityEvent;
    }

    public void SetSlSite(SlSite slSite)
    {
        _slSite = slSite;
    }

    public void SetState(States state)
    {
        _state = state;
    }

    public void SetCompleteEventFillPoint(object completeEventFillPoint)
    {
        _completeEventFillPoint = completeEventFillPoint;
    }

    public void SetWrongLocation(object wrongLocation)
    {
        _wrongLocation = wrongLocation;
    }

    /// <summary>
    /// Rebuilds the map from scratch, so fields emptied or removed since the last save drop out.
    /// </summary>
    public void SaveFlexToDynamic()
    {
        (_dynamicLocalParameters ??
         (_dynamicLocalParameters = new Dictionary<string, FlexDynamic>()))
        .Clear();

        AddFlexToDynamic(Content);
    }

    public void MarkAsClose()
    {
        _closed = true;
    }

    private void ReplaceContentByNew(List<FlexBase> content)
    {
        _content = content;
    }

    private void InitLocalDynamics()
    {
        if (_dynamicLocalParameters == null)
        {
            _dynamicLocalParameters = new Dictionary<string, FlexDynamic>();
        }
    }

    private bool ExistServerDynamic()
    {
        return IsDynamicForDefaultValues() || IsDynamicInOldReport();
    }

    private bool IsDynamicForDefaultValues()
    {
        return _dynamicParameters != null;
    }

    private bool IsDynamicInOldReport()
    {
        return _report?.DynamicParameters != null;
    }

    private void FillLocalDynamicFromServer()
    {
        foreach (var dyn in ChooseDynamic())
        {
            CopyOrUpdateLocalParameter(dyn);
        }
    }

    /// <summary>
    /// When the report carries its own parameters, they are used and _dynamicParameters is ignored.
    /// </summary>
    private IList<FlexDynamic> ChooseDynamic()
    {
        return !IsDynamicInOldReport()
            ? _dynamicParameters : _report.DynamicParameters;
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate id; the entry is then replaced, so the last parameter
    /// with a given id wins.
    /// </summary>
    private void CopyOrUpdateLocalParameter(FlexDynamic dyn)
    {
        try
        {
            _dynamicLocalParameters.Add(dyn.Id, dyn);
        }
        catch (ArgumentException e)
        {
            Logger.Error($"Add dyn = {dyn} throw {e.Message} {e.StackTrace}", e);
            _dynamicLocalParameters.Remove(dyn.Id);
            _dynamicLocalParameters.Add(dyn.Id, dyn);
        }
    }

    /// <summary>
    /// Keys are built the same way as in AddFlexToDynamic, so saved values land back on the same
    /// fields. A leaf with no entry is logged and skipped, keeping its current value.
    /// </summary>
    private void FillContentByValueFromDynamic(
        IList<FlexBase> content, string parentId = "")
    {
        FlexDynamic dyn = null;
        foreach (FlexBase flex in content)
        {
            try
            {
                if (flex.GetFlexType() == FlexType.Folder)
                {
                    FillContentByValueFromDynamic((flex as FlexFolder)?.Content, 
                        parentId + flex.Id  + ".");
                }
                else
                {
                    dyn = _dynamicLocalParameters[parentId + flex.Id];
                }
                
            }
            catch (KeyNotFoundException e)
            {
                Logger.Error($"flex.Id = {flex.Id} throw {e.Message} {e.StackTrace}", e);
                continue;
            }

            if (flex is FlexValue value)
            {
                try
                {
                    // A value that fails to parse is logged, and its attributes are still copied
                    // below.
                    value.SetValueFromString(dyn?.Value);
                }
                catch (Exception e)
                {
                    Logger.Error($"(flex as FlexValue).SetValueFromString({dyn?.Value}); " +
                                 $"throw {e.Message} {e.StackTrace}", e);
                }
                
                value.Attributes = dyn?.Attributes;
            }
        }
    }

    /// <summary>
    /// Stores only non-empty leaves: enums keep their selected id, other values their ToString
    /// text. Paths must be unique in the tree, because Dictionary.Add throws on a repeat.
    /// </summary>
    private void AddFlexToDynamic(IList<FlexBase> content, string parentId = "")
    {
        if (content == null)
        {
            return;
        }

        foreach (FlexBase flex in content)
        {
            if (flex.GetFlexType() == FlexType.Folder)
            {
                AddFlexToDynamic((flex as FlexFolder)?.Content, parentId + flex.Id  + ".");
            }
            else if (!flex.IsEmpty())
            {
                if (flex.GetFlexType() == FlexType.Enum)
                {
                    _dynamicLocalParameters.Add(parentId + flex.Id
                        , new FlexDynamic((flex as FlexEnum)?.SelectedId, 
                                          parentId + flex.Id)
                        {
                            Attributes = flex.Attributes
                        }
                    );
                }
                else
                {
                    _dynamicLocalParameters.Add(parentId + flex.Id, 
                        new FlexDynamic((flex as FlexValue)?.ToString(), parentId + flex.Id)
                        {
                            Attributes = flex.Attributes
                        });
                }
            }
        }
    }

    /// <summary>
    /// Writes the inherited fields of the event directly, including ones the event exposes no
    /// setter for. Defaults are an empty hash, not closed, NotStarted, and the -1 site set by the
    /// constructor.
    /// </summary>
    public class EventStandardBuilder
    {
        /// <summary>
        /// After the date the text looks like 14:05:09.000000+02:00. Formatting with the fixed
        /// en-GB culture keeps it independent of the thread culture.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.ffffffzzz";
        private readonly EventStandard _eventSl;

        public EventStandardBuilder(IServerTimeProviderReadOnly serverTimeProvider)
        {
            _eventSl = new EventStandard(serverTimeProvider)
            {
                _hash = String.Empty,
                _closed = false,
                _state = States.NotStarted
            };
        }
        
        public int Id
        {
            set => _eventSl._id = value;
        }

        public string Hash
        {
            set => _eventSl._hash = value;
        }

        public int SiteId
        {
            set => _eventSl._site = new SiteData {id = value};
        }

        public int ActivityId
        {
            set => _eventSl._activity = new ActivityEventData {id = value};
        }

        public CompilationOrderData Compilation
        {
            set => _eventSl._compilationHead = value;
        }
        
        public int Priority
        {
            set => _eventSl._priority = value;
        }
        
        public virtual DateTime StartDate
        {
            set
            {
                // Both the string, which the StartDate getter parses, and the DateTime field are
                // written, so the two agree.
                _eventSl._startDateStr = value.ToString(DateTimeFormat,
                    System.Globalization.CultureInfo.GetCultureInfo("en-GB")); 
                _eventSl._startDate = value;
            }
        }
        
        public DateTime EndDate
        {
            set
            {
                _eventSl._endDateStr = value.ToString(DateTimeFormat,
                    System.Globalization.CultureInfo.GetCultureInfo("en-GB")); 
                _eventSl._endDate = value;
            }
        }
        
        public virtual DateTime DueDate
        {
            set
            {
                _eventSl._dueDateStr = value.ToString(DateTimeFormat,
                    System.Globalization.CultureInfo.GetCultureInfo("en-GB")); 
                _eventSl._dueDate = value;
            }
        }
        
        public virtual DateTime StartFromDate
        {
            set
            {
                _eventSl._startFromDateStr = value.ToString(DateTimeFormat,
                    System.Globalization.CultureInfo.GetCultureInfo("en-GB")); 
                _eventSl._startFromDate = value;
            }
        }

        /// <summary>
        /// Returns the same instance every time, so setters called after Build still change the
        /// returned event.
        /// </summary>
        public EventStandard Build()
        {
            return _eventSl;
        }
    }
}
