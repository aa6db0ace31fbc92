/*
 * Flattens a custom view into one SQLite row of CustomViewsTable and gives sqlite-net a type to
 * read those rows into. Simple scalar fields are copied as they are. The layout, filter, view
 * type, map search settings and child views are stored as JSON text produced by Newtonsoft.Json,
 * so code reading those columns has to deserialize them.
 */
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Views.Standard.Models.Dao;

/// <summary>
/// SQLite model (DTO) for custom view.
/// View object (POJO) is custom data model.
/// DTO (Data Transfer Object) is model for data in DB.
/// </summary>
[Table("CustomViewsTable")]
public class CustomViewDto : ICustomResourceDto
{
    /// <summary>
    /// Surrogate key generated by SQLite. The view's own Id is kept separately in Id, and a view is
    /// located by the Id and CoId pair rather than by this key.
    /// </summary>
    [PrimaryKey, AutoIncrement, Unique] public int PrKey { get; set; }
    public int Id { get; set; }
    public int CoId { get; set; }
    public long Hash { get; set; }
    public string Layout { get; set; }
    public string Filter { get; set; }
    public string Name { get; set; }
    public string Alias { get; set; }
    public int Order { get; set; }
    public string ScriptVisibilityRule { get; set; }
    public string ViewType { get; set; }
    public bool Visible { get; set; }
    public string ConditionScript { get; set; }
    public string SearchOnMap { get; set; }
    public bool QuickLegend { get; set; }
    public int Appearance { get; set; }
    public bool IsEditable { get; set; }
    public string CellEditCondition { get; set; }
    public bool DisplayEditIcon { get; set; }
    public bool CanOpenForm { get; set; }
    public string ReportAlias { get; set; }
    public bool ShowActionsOnGrid { get; set; }
    public string DefaultView { get; set; }

    public string ChildViews { get; set; }

    /// <summary>
    /// The parameterless constructor lets sqlite-net create instances when it materializes rows.
    /// </summary>
    public CustomViewDto()
    {
    }

    public CustomViewDto(CustomView data, int coId, long timeOfLastSync)
    {
        Id = data.Id;
        CoId = coId;
        // The Hash column stores the sync time that was passed in, not a hash computed from the
        // view's content.
        Hash = timeOfLastSync;
        // Serialized with default Newtonsoft settings, so a null Layout is stored as the text
        // "null".
        Layout = JsonConvert.SerializeObject(data.Layout);
        Filter = JsonConvert.SerializeObject(data.Filter);
        Name = data.Name;
        Alias = data.Alias;
        Order = data.Order;
        ScriptVisibilityRule = data.ScriptVisibilityRule;
        ViewType = JsonConvert.SerializeObject(data.ViewType);
        Visible = data.Visible;
        ConditionScript = data.ConditionScript;
        QuickLegend = data.QuickLegend;
        SearchOnMap = JsonConvert.SerializeObject(data.SearchOnMap);
        Appearance = data.Appearance;
        IsEditable = data.IsEditable;
        CellEditCondition = data.CellEditCondition;
        DisplayEditIcon = data.DisplayEditIcon;
        CanOpenForm = data.CanOpenForm;
        ReportAlias = data.ReportAlias;
        ShowActionsOnGrid = data.ShowActionsOnGrid;
        DefaultView = data.DefaultView;
        ChildViews = JsonConvert.SerializeObject(data.ChildViews);
    }
}
