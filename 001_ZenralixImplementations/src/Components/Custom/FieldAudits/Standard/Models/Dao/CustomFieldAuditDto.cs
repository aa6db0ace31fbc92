using SQLite;
using Zenralix.Interfaces.Components.Custom.FieldAudits.Models.Beans;
using Zenralix.Interfaces.Components.DbManager;

namespace Zenralix.Implementations.Components.Custom.FieldAudits.Standard.Models.Dao;

/// <summary>
/// One field change. The audit's user is the row's user, so each user sees and sends only their
/// own audits. Date holds UTC ticks.
/// </summary>
[Table("CustomFieldAuditsTable")]
public class CustomFieldAuditDto : IUserDependencyDto
{
    [PrimaryKey, AutoIncrement, Unique]
    public int Id { get; set; }

    public int CoId { get; set; }
    public int CiId { get; set; }
    public int FieldId { get; set; }
    public AuditStatuses Status { get; set; }
    public AuditTypes Type { get; set; }
    public string OldValue { get; set; }
    public string NewValue { get; set; }
    public long Date { get; set; }
    public int UserId { get; set; }

    public CustomFieldAuditDto()
    {
    }

    /// <summary>
    /// The id is left to the storage.
    /// </summary>
    public CustomFieldAuditDto(CustomFieldAudit data)
    {
        CoId = data.CoId;
        CiId = data.CiId;
        FieldId = data.FieldId;
        Status = data.Status;
        Type = data.AuditType;
        OldValue = data.OldValue;
        NewValue = data.NewValue;
        Date = data.Date.ToUniversalTime().Ticks;
        UserId = data.User?.Id ?? 0;
    }
}
