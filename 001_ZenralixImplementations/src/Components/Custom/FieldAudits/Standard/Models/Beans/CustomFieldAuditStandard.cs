using System.Runtime.Serialization;
using Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;

namespace Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Models.Beans;

/// <summary>
/// The audit bean's setters throw, so a new local audit and a stored row fill its protected
/// fields here.
/// </summary>
[DataContract]
public class CustomFieldAuditStandard : CustomFieldAudit
{
    /// <summary>
    /// A local audit not stored yet: the storage gives it its id.
    /// </summary>
    public CustomFieldAuditStandard(int coId, int ciId, int fieldId, DateTime date, string oldValue,
        string newValue, AuditTypes type, AuditStatuses status, int userId)
    {
        _coId = coId;
        _ciId = ciId;
        _fieldId = fieldId;
        _date = date;
        _oldValue = oldValue;
        _newValue = newValue;
        _type = type;
        _status = status;
        _user = new AuditParamUser(userId);
    }

    public CustomFieldAuditStandard(CustomFieldAuditDto dto)
    {
        _id = dto.Id;
        _coId = dto.CoId;
        _ciId = dto.CiId;
        _fieldId = dto.FieldId;
        // Stored as UTC ticks, read back as local time.
        _date = new DateTime(dto.Date, DateTimeKind.Utc).ToLocalTime();
        _oldValue = dto.OldValue;
        _newValue = dto.NewValue;
        _type = dto.Type;
        _status = dto.Status;
        _user = new AuditParamUser(dto.UserId);
    }
}
