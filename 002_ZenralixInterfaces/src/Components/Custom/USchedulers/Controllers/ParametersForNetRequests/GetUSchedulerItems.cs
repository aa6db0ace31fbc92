using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.USchedulers.Controllers.ParametersForNetRequests;

/// <summary>
/// The scheduler items of a calendar view between two dates; the dates are text in
/// DateTimeExtension.ZenralixFormat.
/// </summary>
[DataContract]
public class GetUSchedulerItems
{
    private const string KeyCoId = "co_id";
    private const string KeyViewId = "view_id";
    private const string KeyStartDate = "start_date";
    private const string KeyEndDate = "end_date";

    /// <summary>
    /// The serializer reads the attributes on the protected fields, which set the wire names co_id,
    /// view_id, start_date and end_date. The properties themselves carry no DataMember.
    /// </summary>
    [DataMember(Name = KeyCoId)]
    protected int _coId;
    public int CoId { get => _coId; set => _coId = value; }

    [DataMember(Name = KeyViewId)]
    protected int _viewId;
    public int ViewId { get => _viewId; set => _viewId = value; }

    /// <summary>
    /// The dates travel as text exactly as they are set, with nothing here checking their format.
    /// </summary>
    [DataMember(Name = KeyStartDate)]
    protected string _startDate;
    public string StartDate { get => _startDate; set => _startDate = value; }

    [DataMember(Name = KeyEndDate)]
    protected string _endDate;
    public string EndDate { get => _endDate; set => _endDate = value; }
}
