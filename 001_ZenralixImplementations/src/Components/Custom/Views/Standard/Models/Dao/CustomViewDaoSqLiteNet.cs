using Zenralix.Implementations.Components.Custom.Resources.Standard.Models.Dao;
using Zenralix.Implementations.Components.Custom.Views.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;

namespace Zenralix.Implementations.Components.Custom.Views.Standard.Models.Dao;

/// <summary>
/// SQLite implementation of the view DAO.
/// </summary>
public class CustomViewDaoSqLiteNet
    : CustomResourceDaoSqLiteNet<CustomView, CustomViewDto>, ICustomViewDao
{
    /// <summary>
    /// Matches the Table attribute on CustomViewDto and the table named in each query below.
    /// </summary>
    private const string TableName = "CustomViewsTable";

    /// <summary>
    /// "IS" instead of "=" also matches when a bound parameter is null.
    /// </summary>
    private const string SqlRequestForViewByIdCoId = "SELECT * FROM CustomViewsTable WHERE Id IS ? AND CoId IS ?";
    private const string SqlRequestForViewsByCoId = "SELECT * FROM CustomViewsTable WHERE CoId IS ?";
    private const string SqlRequestForDeleteViewByIdCoId = "DELETE FROM CustomViewsTable WHERE Id IS ? AND CoId IS ?";
    private const string SqlRequestForDeleteViewsByCoId = "DELETE FROM CustomViewsTable WHERE CoId IS ?";

    /// <summary>
    /// SQL for fetching a view by id.
    /// </summary>
    public override string SqlRequestForResourceByIdCoId => SqlRequestForViewByIdCoId;

    /// <summary>
    /// SQL for listing views by object id.
    /// </summary>
    public override string SqlRequestForResourcesByCoId => SqlRequestForViewsByCoId;

    /// <summary>
    /// SQL for deleting a view by id.
    /// </summary>
    public override string SqlRequestForDeleteResourcesByIdCoId => SqlRequestForDeleteViewByIdCoId;

    /// <summary>
    /// SQL for deleting views by object id.
    /// </summary>
    public override string SqlRequestForDeleteResourcesByCoId => SqlRequestForDeleteViewsByCoId;

    /// <summary>
    /// Constructs a view DAO.
    /// </summary>
    public CustomViewDaoSqLiteNet(IDbManager dbManager)
        : base(dbManager)
    {
    }

    /// <summary>
    /// Creates a view instance from DTO.
    /// </summary>
    public override CustomView CreateResource(CustomViewDto dto)
    {
        // Rebuilds the view from the stored DTO, the counterpart of CreateDto.
        return new CustomViewStandard(dto);
    }

    /// <summary>
    /// Creates a DTO from a view instance.
    /// </summary>
    public override CustomViewDto CreateDto(CustomView data, int coId, long timeOfLastSync)
    {
        // The last sync time is stored in the DTO's Hash field.
        return new CustomViewDto(data, coId, timeOfLastSync);
    }
}
