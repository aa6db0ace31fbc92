/*
 * Extends the inherited view state with object, parent and filter keys and a view type. An
 * instance is filled either from a stored row, where list groups, status and view type are parsed
 * back from the JSON text the DTO wrote, or from fresh data, which starts as a Grid view with
 * empty conditions and query. Meta builds a new object from the key fields on each read. Increase
 * and Decrease adjust the inherited count in place.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;
// ReSharper disable ConvertToAutoProperty
// ReSharper disable PrivateFieldCanBeConvertedToLocalVariable
// ReSharper disable SuggestBaseTypeForParameterInConstructor

namespace Zenralix.Implementations.Components.Custom.InstanceViews.Standard.Models.Beans;

[DataContract]
public class CustomInstanceViewStandard : CustomInstanceView
{
    public int CoId { get; set; }

    public string? Conditions { get; set; }

    public string? Query { get; set; }
    
    public int ParentCoId { get; set; }
    
    public int ParentCiId { get; set; }

    public int ParentFieldId { get; set; }

    public CustomInstanceViewType ViewType { get; set; }

    public override CustomInstanceViewMeta? Meta => new CustomInstanceViewMeta
        {
            CoId = CoId,
            Conditions = Conditions,
            Query = Query,
            ParentCoId = ParentCoId,
            ParentCiId = ParentCiId,
            ParentFieldId = ParentFieldId,
        };

    public CustomInstanceViewStandard()
    {

    }

    public CustomInstanceViewStandard(CustomInstanceViewDto dto)
    {
        _id = dto.Id;
        _count = dto.Count;
        _hash = dto.Hash;
        // The same JSON serializer must be used here and in CustomInstanceViewDto, or stored
        // groups, status and view type will not round-trip.
        _listGroups = JsonConvert.DeserializeObject<IList<CustomInstanceViewGroup>>(dto.ListGroups);
        _reliable = dto.Reliable;
        _lastSyncTime = dto.LastSyncTime;
        _status = JsonConvert.DeserializeObject<InstanceViewStatuses>(dto.Status);
        CoId = dto.CoId;
        ParentCiId = dto.ParentCiId;
        ViewType = JsonConvert.DeserializeObject<CustomInstanceViewType>(dto.ViewType);
        ParentCoId = dto.ParentCoId;
        ParentFieldId = dto.ParentFieldId;
        Conditions = dto.Conditions;
        Query = dto.Query;
    }

    public CustomInstanceViewStandard(int coId, int id, int count, IList<CustomInstanceViewGroup> listGroups, long time)
    {
        _id = id;
        CoId = coId;
        // Empty strings rather than null keep this view comparable with stored rows, whose
        // conditions and query are never null.
        Conditions = string.Empty;
        _count = count;
        _listGroups = listGroups;
        _lastSyncTime = time;
        // default gives the enum's zero value.
        _status = default;
        ViewType = CustomInstanceViewType.Grid;
        Query = string.Empty;
    }

    /// <summary>
    /// Neither method checks range: a count of 3 decreased by 5 becomes -2.
    /// </summary>
    public void Increase(int count)
    {
        _count += count;
    }

    public void Decrease(int count)
    {
        _count -= count;
    }
}
