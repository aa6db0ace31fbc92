using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.ActivityEvents.Standard.Models.Dao;
using Zenralix.Interfaces.Components.ActivityEvents.Models;

namespace Zenralix.Implementations.Components.ActivityEvents.Standard.Models.Beans;

/// <summary>
/// An activity (kind of work) of the server's list; the JSON names come from the DataMember
/// attributes of ActivityEvent.
/// </summary>
[DataContract]
public class ActivityEventStandard : ActivityEvent
{
    public ActivityEventStandard()
    {
    }

    public ActivityEventStandard(ActivityEventDto dto)
    {
        _tableId = dto.TableId;
        _id = dto.Id;
        _canPartial = dto.CanPartial;
        _requiredSite = dto.RequiredSite;
        _name = dto.Name;
        _compilation = JsonConvert.DeserializeObject<CompilationHead>(dto.Compilation ?? "null");
        _defaultDuration = dto.DefaultDuration;
        _canCreate = dto.CanCreate;
        _naAvailable = dto.NaAvailable;
        _skipAvailable = dto.SkipAvailable;
    }
}
