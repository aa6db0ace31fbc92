using Zenralix.Implementations.Components.Custom.CoReports.Standard.Models.Dao.SqLiteNet;
using Zenralix.Interfaces.Components.Custom.CoReports.Models.Beans;

namespace Zenralix.Implementations.Components.Custom.CoReports.Standard.Models.Beans;

/// <summary>
/// A report as the server sends it (deserialized) or as it was stored, with the time it was
/// received.
/// </summary>
public class CoReportStandard : CoReport
{
    public CoReportStandard()
    {
    }

    public CoReportStandard(CoReportDto dto)
    {
        _alias = dto.Alias;
        _hash = dto.Hash;
        _type = (CoReportType)dto.Type;
        _name = dto.Name;
        _data = dto.Data;
        _filter = dto.Filter;
        _time = dto.Time;
    }

    /// <summary>
    /// The received report stamped with the time it arrived.
    /// </summary>
    public CoReportStandard(CoReport report, long time)
    {
        _alias = report.Alias;
        _hash = report.Hash;
        _type = report.Type;
        _name = report.Name;
        _data = report.Data;
        _filter = report.Filter;
        _time = time;
    }
}
