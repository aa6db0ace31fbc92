using SQLite;
using Zenralix.Implementations.Components.Custom.CoReports.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.CoReports.Models.Beans;
using Zenralix.Interfaces.Components.Custom.CoReports.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;

namespace Zenralix.Implementations.Components.Custom.CoReports.Standard.Models.Dao.SqLiteNet;

/// <summary>
/// One row per report, keyed by its alias; a report stored again replaces the row.
/// </summary>
public class CoReportDaoStandard : ICoReportDao
{
    private const string SqlRequestByAlias = "SELECT * FROM CoReportsTable WHERE Alias = ?";

    private readonly IDbManager _dbManager;

    public CoReportDaoStandard(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void Clear()
    {
        _dbManager.ClearTable<CoReportDto>();
    }

    public CoReport Get(string alias)
    {
        // Alias is the primary key, so at most one row matches. No row gives null.
        var dto = _dbManager.Query<CoReportDto>(SqlRequestByAlias, alias).FirstOrDefault();
        return dto == null ? null : new CoReportStandard(dto);
    }

    public void Insert(CoReport data)
    {
        // Type is cast to a byte, which keeps only the low byte. CoReportType values must stay
        // within 0–255 to be stored unchanged.
        _dbManager.Insert(new CoReportDto
        {
            Alias = data.Alias,
            Hash = data.Hash,
            Type = (byte)data.Type,
            Name = data.Name,
            Data = data.Data,
            Filter = data.Filter,
            Time = data.Time
        });
    }
}

[Table("CoReportsTable")]
public class CoReportDto
{
    /// <summary>
    /// Alias is the primary key, so there is one row per report alias.
    /// </summary>
    [PrimaryKey]
    public string Alias { get; set; }

    public string Hash { get; set; }

    /// <summary>
    /// The CoReportType value.
    /// </summary>
    public byte Type { get; set; }

    public string Name { get; set; }

    public string Data { get; set; }

    public string Filter { get; set; }

    /// <summary>
    /// Ticks of the moment the report was received.
    /// </summary>
    public long Time { get; set; }
}
