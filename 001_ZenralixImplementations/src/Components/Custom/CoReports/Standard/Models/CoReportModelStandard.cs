using Zenralix.Interfaces.Components.Custom.CoReports.Models;
using Zenralix.Interfaces.Components.Custom.CoReports.Models.Beans;
using Zenralix.Interfaces.Components.Custom.CoReports.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.CoReports.Standard.Models;

public class CoReportModelStandard : ICoReportModel
{
    private readonly ICoReportDao _dao;

    public CoReportModelStandard(ICoReportDao dao)
    {
        _dao = dao;
    }

    public CoReport GetCoReport(string alias)
    {
        // A null or empty alias returns null without querying the store.
        return string.IsNullOrEmpty(alias) ? null : _dao.Get(alias);
    }

    public void SetCoReport(CoReport data)
    {
        _dao.Insert(data);
    }
}
