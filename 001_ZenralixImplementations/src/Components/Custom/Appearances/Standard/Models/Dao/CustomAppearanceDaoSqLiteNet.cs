using Newtonsoft.Json;
using SQLite;
using Zenralix.Implementations.Components.Custom.Appearances.Standard.Models.Beans;
using Zenralix.Implementations.Components.Custom.Resources.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Appearances.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Resources.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Implementations.Components.Custom.Appearances.Standard.Models.Dao;

/// <summary>
/// Binds the generic resource DAO to the appearances table.
/// </summary>
public class CustomAppearanceDaoSqLiteNet :
    CustomResourceDaoSqLiteNet<CustomAppearance, CustomAppearanceDto>,
    ICustomAppearanceDao
{
    /// <summary>
    /// Must match the Table attribute on CustomAppearanceDto.
    /// </summary>
    private const string TableName = "CustomAppearancesTable";

    /// <summary>
    /// IS rather than = also matches a NULL parameter; Id binds first, then CoId.
    /// </summary>
    private const string SqlRequestForAppearanceByIdCoId = $"SELECT * FROM {TableName} WHERE Id IS ? AND CoId IS ?";
    private const string SqlRequestForAppearancesByCoId = $"SELECT * FROM {TableName} WHERE CoId IS ?";
    private const string SqlRequestForDeleteAppearanceByIdCoId = $"DELETE FROM {TableName} WHERE Id IS ? AND CoId IS ?";
    private const string SqlRequestForDeleteAppearancesByCoId = $"DELETE FROM {TableName} WHERE CoId IS ?";

    public CustomAppearanceDaoSqLiteNet(IDbManager dbManager) : base(dbManager)
    {
    }

    public override string SqlRequestForResourceByIdCoId => SqlRequestForAppearanceByIdCoId;

    public override string SqlRequestForResourcesByCoId => SqlRequestForAppearancesByCoId;

    public override string SqlRequestForDeleteResourcesByIdCoId => SqlRequestForDeleteAppearanceByIdCoId;

    public override string SqlRequestForDeleteResourcesByCoId => SqlRequestForDeleteAppearancesByCoId;

    public override CustomAppearance CreateResource(CustomAppearanceDto dto) => new CustomAppearanceStandard(dto);

    public override CustomAppearanceDto CreateDto(CustomAppearance data, int coId, long timeOfLastSync) =>
        new(data, coId, timeOfLastSync);
}

/// <summary>
/// Stored row of an appearance. Nested members are JSON text and the type is its server name.
/// Data and Resources, which the server sends inside script_result, are kept as JSON text too.
/// </summary>
[Table("CustomAppearancesTable")]
public class CustomAppearanceDto : ICustomResourceDto
{
    [PrimaryKey, AutoIncrement, Unique]
    public int PrKey { get; set; }
    public int Id { get; set; }
    public int CoId { get; set; }
    /// <summary>
    /// Time of the last sync, not a content hash.
    /// </summary>
    public long Hash { get; set; }
    public string Type { get; set; }
    public string Name { get; set; }
    public string Color { get; set; }
    public int PinIcon { get; set; }
    public bool ShowSitesUsers { get; set; }
    public string Rules { get; set; }
    public string PointRules { get; set; }
    public string LinkRules { get; set; }
    public string SegmentRules { get; set; }
    public string StartAtField { get; set; }
    public string EndAtField { get; set; }
    public string AccessFields { get; set; }
    public bool AmPmGrouping { get; set; }
    public bool SummaryLoad { get; set; }
    public bool ShowCapacity { get; set; }
    public string DefaultBackgroundColor { get; set; }
    public string DefaultMarkColor { get; set; }
    public string Duration { get; set; }
    public string Resource { get; set; }
    public string TextRules { get; set; }
    public string MarkRules { get; set; }
    public string BackgroundColorRules { get; set; }
    public string Options { get; set; }
    public string Data { get; set; }
    public string Resources { get; set; }

    public CustomAppearanceDto()
    {
    }

    public CustomAppearanceDto(CustomAppearance data, int coId, long timeOfLastSync)
    {
        Id = data.Id;
        CoId = coId;
        Hash = timeOfLastSync;
        Type = data.Type.GetDescription();
        Name = data.Name;
        Color = data.Color;
        PinIcon = (int) data.PinIcon;
        ShowSitesUsers = data.ShowSitesUsers;
        // A missing member is stored as "null" and reads back as null, as it came from the server.
        Rules = JsonConvert.SerializeObject(data.Rules);
        PointRules = JsonConvert.SerializeObject(data.PointRules);
        LinkRules = JsonConvert.SerializeObject(data.LinkRules);
        SegmentRules = JsonConvert.SerializeObject(data.SegmentRules);
        StartAtField = JsonConvert.SerializeObject(data.StartAtField);
        EndAtField = JsonConvert.SerializeObject(data.EndAtField);
        AccessFields = data.AccessFields;
        AmPmGrouping = data.AmPmGrouping;
        SummaryLoad = data.SummaryLoad;
        ShowCapacity = data.ShowCapacity;
        DefaultBackgroundColor = data.DefaultBackgroundColor;
        DefaultMarkColor = data.DefaultMarkColor;
        Duration = JsonConvert.SerializeObject(data.Duration);
        Resource = JsonConvert.SerializeObject(data.Resource);
        TextRules = JsonConvert.SerializeObject(data.TextRules);
        MarkRules = JsonConvert.SerializeObject(data.MarkRules);
        BackgroundColorRules = JsonConvert.SerializeObject(data.BackgroundColorRules);
        // The options are read only as text, so the text is what is kept.
        Options = data.Options;
        Data = JsonConvert.SerializeObject(data.Data);
        Resources = JsonConvert.SerializeObject(data.Resources);
    }
}
