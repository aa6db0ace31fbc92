/*
 * Maps a CustomComment bean onto a row of CustomCommentsTable. The status is stored as compact
 * JSON, and CreatedAt stays the bean's string rather than becoming ticks.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.DbManager;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;

[Table("CustomCommentsTable")]
public class CustomCommentDto : IUserDependencyDto
{
    [PrimaryKey, AutoIncrement, Unique]
    public int PrKey { get; set; }

    public int Id { get; set; }
    public int CoId { get; set; }
    public int CiId { get; set; }
    public int ParentId { get; set; }
    public int FieldId { get; set; }
    public string CreatedAt { get; set; }
    public string CreatedBy { get; set; }
    public string Comment { get; set; }
    public string Status { get; set; }
    public int UserId { get; set; }

    public CustomCommentDto()
    {
    }

    /// <summary>
    /// Runs the single-argument constructor first, then overwrites the CoId and CiId copied from
    /// the bean with the values passed in.
    /// </summary>
    public CustomCommentDto(int coId, int ciId, CustomComment data) : this(data)
    {
        CoId = coId;
        CiId = ciId;
    }

    public CustomCommentDto(CustomComment data)
    {
        Id = data.Id;
        CoId = data.CoId;
        CiId = data.CiId;
        ParentId = data.ParentId;
        FieldId = data.FieldId;
        CreatedAt = data.CreatedAt;
        CreatedBy = data.CreatedBy;
        Comment = data.Comment;
        // Status is serialized without indentation; neither constructor sets UserId.
        Status = JsonConvert.SerializeObject(data.Status, Formatting.None);
    }
}
