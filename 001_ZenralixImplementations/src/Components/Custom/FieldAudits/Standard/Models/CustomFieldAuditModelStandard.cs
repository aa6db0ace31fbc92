using Zenralix.Interfaces.Components.Custom.FieldAudits.Models;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Dao;

namespace Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Models;

/// <summary>
/// Field audits kept on the device until they are sent.
/// </summary>
public class CustomFieldAuditModelStandard : ICustomFieldAuditModel
{
    private readonly ICustomFieldAuditDao _dao;

    public CustomFieldAuditModelStandard(ICustomFieldAuditDao dao)
    {
        _dao = dao;
    }

    public void SetAudit(CustomFieldAudit audit)
    {
        _dao.Insert(audit);
    }

    public IList<CustomFieldAudit> GetAudits(int coId, int ciId)
    {
        return _dao.GetList(coId, ciId);
    }

    public IList<CustomFieldAudit> GetAudits(int coId, int ciId, int fieldId)
    {
        return _dao.GetList(coId, ciId, fieldId);
    }

    public void UpdateStatuses(int coId, int ciId, AuditTypes type, AuditStatuses oldStatus, AuditStatuses newStatus)
    {
        // Statuses change one row at a time, and only for audits of the given type whose status is
        // oldStatus. Other audits of the record keep their status.
        foreach (var audit in _dao.GetList(coId, ciId).Where(x => x.AuditType == type && x.Status == oldStatus))
        {
            _dao.UpdateStatus(audit.Id, newStatus);
        }
    }

    public void UpdateCiId(int coId, int oldCiId, int newCiId)
    {
        // Rewrites CiId on every audit of the record, so its audits follow the record when its id
        // changes.
        _dao.UpdateId(coId, oldCiId, newCiId);
    }

    public IList<CustomFieldAudit> GetNotSyncAudits(int coId)
    {
        // Returns the NotSync audits of every record of the object.
        return _dao.GetList(coId, AuditStatuses.NotSync);
    }
}
