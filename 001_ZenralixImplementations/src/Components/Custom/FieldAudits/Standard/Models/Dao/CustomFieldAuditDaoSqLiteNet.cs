using Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Dao;
using Zenralix.Interfaces.Components.DbManager;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Models.Dao;

/// <summary>
/// Audits in CustomFieldAuditsTable. Lists come oldest first.
/// </summary>
public class CustomFieldAuditDaoSqLiteNet : ICustomFieldAuditDao
{
    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomFieldAuditDaoSqLiteNet>();

    /// <summary>
    /// IS is SQLite's null-aware equality. With the int arguments passed here it matches the same
    /// rows as =.
    /// </summary>
    private const string SqlRequestForAuditsByCoIdCiId =
        "SELECT * FROM CustomFieldAuditsTable WHERE CoId IS ? AND CiId IS ?";

    /// <summary>
    /// Each query extends the previous one with more placeholders. Arguments must be passed in
    /// placeholder order: CoId, CiId, FieldId, Type, Status.
    /// </summary>
    private const string SqlRequestForAuditsByCoIdCiIdFieldId = SqlRequestForAuditsByCoIdCiId + " AND FieldId IS ?";

    private const string SqlRequestForAuditsByCoIdCiIdFieldIdTypeStatus =
        SqlRequestForAuditsByCoIdCiIdFieldId + " AND Type IS ? AND Status IS ?";

    private const string SqlRequestForAuditsByTypeStatus =
        "SELECT * FROM CustomFieldAuditsTable WHERE Type IS ? AND Status IS ?";

    private const string SqlRequestForAuditsByCoIdStatus =
        "SELECT * FROM CustomFieldAuditsTable WHERE CoId IS ? AND Status IS ?";

    private const string SqlRequestForUpdateCiId =
        "UPDATE CustomFieldAuditsTable SET CiId = ? WHERE CoId IS ? AND CiId IS ?";

    private const string SqlRequestForUpdateStatus =
        "UPDATE CustomFieldAuditsTable SET Status = ? WHERE Id IS ?";

    private readonly IDbManager _dbManager;

    public CustomFieldAuditDaoSqLiteNet(IDbManager dbManager)
    {
        _dbManager = dbManager;
    }

    public void Insert(CustomFieldAudit data)
    {
        // A null audit is ignored without error.
        if (data == null) return;
        _dbManager.Insert(new CustomFieldAuditDto(data));
    }

    public IList<CustomFieldAudit> GetList(int coId, int ciId)
    {
        return Read(SqlRequestForAuditsByCoIdCiId, coId, ciId);
    }

    public IList<CustomFieldAudit> GetList(int coId, int ciId, int fieldId)
    {
        return Read(SqlRequestForAuditsByCoIdCiIdFieldId, coId, ciId, fieldId);
    }

    public IList<CustomFieldAudit> GetList(int coId, int ciId, int fieldId, AuditTypes type, AuditStatuses status)
    {
        // Enums are passed as ints because the columns hold their numeric values.
        return Read(SqlRequestForAuditsByCoIdCiIdFieldIdTypeStatus, coId, ciId, fieldId, (int)type, (int)status);
    }

    public IList<CustomFieldAudit> GetList(AuditTypes type, AuditStatuses status)
    {
        return Read(SqlRequestForAuditsByTypeStatus, (int)type, (int)status);
    }

    public IList<CustomFieldAudit> GetList(int coId, AuditStatuses status)
    {
        return Read(SqlRequestForAuditsByCoIdStatus, coId, (int)status);
    }

    public void UpdateId(int coId, int oldCiId, int newCiId)
    {
        // Argument order follows the placeholders: new CiId first, then CoId, then the old CiId.
        // Any rows returned by Query are discarded.
        _dbManager.Query<CustomFieldAuditDto>(SqlRequestForUpdateCiId, newCiId, coId, oldCiId);
    }

    public void UpdateStatus(int id, AuditStatuses status)
    {
        _dbManager.Query<CustomFieldAuditDto>(SqlRequestForUpdateStatus, (int)status, id);
    }

    public void ClearTable()
    {
        _dbManager.ClearTable<CustomFieldAuditDto>();
    }

    /// <summary>
    /// A failed read is logged and gives an empty list.
    /// </summary>
    private IList<CustomFieldAudit> Read(string query, params object[] args)
    {
        try
        {
            // Sorted by Date, with Id breaking ties between audits of the same date.
            return _dbManager.Query<CustomFieldAuditDto>(query, args)
                .OrderBy(x => x.Date).ThenBy(x => x.Id)
                .Select(x => (CustomFieldAudit)new CustomFieldAuditStandard(x))
                .ToList();
        }
        catch (Exception e)
        {
            // Exceptions are logged and swallowed, so to callers a failed read looks the same as
            // having no audits.
            Logger.Error($"Read audits throws {e.Message} {e.StackTrace}", e);
            return new List<CustomFieldAudit>();
        }
    }
}
