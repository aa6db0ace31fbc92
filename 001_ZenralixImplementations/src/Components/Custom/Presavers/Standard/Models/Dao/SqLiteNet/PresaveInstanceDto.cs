using Newtonsoft.Json;
using SQLite;
using Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans;
using Zenralix.Interfaces.Components.DbManager;

namespace Zenralix.Implementations.Components.Custom.Presavers.Standard.Models.Dao.SqLiteNet;

/// <summary>
/// One draft of a record form under one parent link. Its fields are rows of
/// PresaveInstanceFieldsTable that point at PrKey; the tabs are kept as JSON text.
/// </summary>
[Table("PresaveInstancesTable")]
public class PresaveInstanceDto : IUserDependencyDto
{
    /// <summary>
    /// SQLite assigns PrKey on insert. A row built from a PresaveInstance keeps 0 until it is
    /// inserted.
    /// </summary>
    [PrimaryKey, AutoIncrement, Unique]
    public int PrKey { get; set; }

    public int CoId { get; set; }
    public int CiId { get; set; }
    public int ViewId { get; set; }
    public int ParentCoId { get; set; }
    public int ParentCiId { get; set; }
    public int ParentFieldId { get; set; }
    public PresaveStatuses Status { get; set; }
    public bool IsAttachmentChanged { get; set; }
    public bool Inserted { get; set; }
    public string Tabs { get; set; }
    public int UserId { get; set; }

    public PresaveInstanceDto()
    {
    }

    /// <summary>
    /// PrKey and UserId are not copied from the draft and stay at 0 unless set afterwards.
    /// </summary>
    public PresaveInstanceDto(PresaveInstance data)
    {
        CoId = data.CoId;
        CiId = data.CiId;
        ViewId = data.ViewId;
        ParentCoId = data.ParentCoId;
        ParentCiId = data.ParentCiId;
        ParentFieldId = data.ParentFieldId;
        Status = data.Status;
        IsAttachmentChanged = data.IsAttachmentChanged;
        Inserted = data.Inserted;
        // A null tab list is stored as an empty JSON array, so the column always holds a list.
        Tabs = JsonConvert.SerializeObject(data.Tabs ?? new List<PresaveFormTab>());
    }

    /// <summary>
    /// The draft with the given field rows.
    /// </summary>
    public PresaveInstance ToPresaveInstance(IList<PresaveInstanceFieldDto> fields)
    {
        // Tabs text that is null or JSON null comes back as an empty list. fields must not be
        // null, because Select throws on null.
        return new PresaveInstance
        {
            CoId = CoId,
            CiId = CiId,
            ViewId = ViewId,
            ParentCoId = ParentCoId,
            ParentCiId = ParentCiId,
            ParentFieldId = ParentFieldId,
            Status = Status,
            IsAttachmentChanged = IsAttachmentChanged,
            Inserted = Inserted,
            Tabs = JsonConvert.DeserializeObject<List<PresaveFormTab>>(Tabs ?? "[]") ?? new List<PresaveFormTab>(),
            Fields = fields.Select(x => x.ToPresaveInstanceField()).ToList()
        };
    }
}
