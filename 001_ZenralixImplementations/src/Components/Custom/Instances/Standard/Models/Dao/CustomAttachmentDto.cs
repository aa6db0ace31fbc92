/*
 * Maps a CustomAttachment bean onto a row of the SQLite-net table CustomAttachmentsTable. The
 * caller supplies the owning CoId and CiId. The other values are copied from the bean, and some
 * are converted to column-friendly types on the way.
 */
using Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Components.DbManager;
using Newtonsoft.Json;
using SQLite;

namespace Zenralix.Implementations.Components.Custom.Instances.Standard.Models.Dao;

[Table("CustomAttachmentsTable")]
public class CustomAttachmentDto : IUserDependencyDto
{
    /// <summary>
    /// SQLite assigns this row key on insert. Id below is the bean's own id and has no uniqueness
    /// constraint here.
    /// </summary>
    [PrimaryKey, AutoIncrement, Unique]
    public int PrKey { get; set; }

    public int Id { get; set; }
    public int CoId { get; set; }
    public int CiId { get; set; }

    public long CreatedAt { get; set; }
    public string CreatedBy { get; set; }

    public int FieldId { get; set; }
    public bool IsFileField { get; set; }
    public string FileName { get; set; }

    public string ServerRelativePath { get; set; }

    public string ThumbServerRelativePath { get; set; }

    public string Status { get; set; }

    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Altitude { get; set; }
    public int SourceAttachmentId { get; set; }

    public string ExifData { get; set; }

    public int FileSize { get; set; }

    public int UserId { get; set; }
    
    /// <summary>
    /// SQLite-net builds rows through this parameterless constructor when reading.
    /// </summary>
    public CustomAttachmentDto()
    {
    }

    /// <summary>
    /// Copies the two ids and the bean fields; UserId is left at its default.
    /// </summary>
    public CustomAttachmentDto(int coId, int ciId, CustomAttachment data)
    {
        Id = data.Id;
        CoId = coId;
        CiId = ciId;
        // The DateTime is stored as its tick count in a long column.
        CreatedAt = data.CreatedAt.Ticks;
        CreatedBy = data.CreatedBy;
        FieldId = data.FieldId;
        IsFileField = data.IsFileField;
        FileName = data.FileName;
        ServerRelativePath = data.ServerRelativePath;
        ThumbServerRelativePath = data.ThumbServerRelativePath;
        // Status is kept as compact JSON text.
        Status = JsonConvert.SerializeObject(data.Status, Formatting.None);
        Latitude = data.Latitude;
        Longitude = data.Longitude;
        Altitude = data.Altitude;
        // A null source id is stored as 0.
        SourceAttachmentId = data.SourceAttachmentId.GetValueOrDefault();
        ExifData = data.ExifData;
        FileSize = data.FileSize;
    }
}
