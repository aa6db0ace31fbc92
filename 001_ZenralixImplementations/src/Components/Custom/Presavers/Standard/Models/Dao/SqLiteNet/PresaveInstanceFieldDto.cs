using Newtonsoft.Json;
using SQLite;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Presavers.Models.Beans;
using Zenralix.Interfaces.Components.DbManager;

namespace Zenralix.Implementations.Components.Custom.Presavers.Standard.Models.Dao.SqLiteNet;

/// <summary>
/// One field of a draft; PresaveId is the PrKey of its PresaveInstancesTable row. The lists are
/// kept as JSON text. The sub type is an enum of a type that depends on the field type, so its
/// type name is kept beside its value.
/// </summary>
[Table("PresaveInstanceFieldsTable")]
public class PresaveInstanceFieldDto : IUserDependencyDto
{
    [PrimaryKey, AutoIncrement, Unique]
    public int PrKey { get; set; }

    public int PresaveId { get; set; }
    public int FieldId { get; set; }
    public string FieldName { get; set; }
    public string InitialFieldName { get; set; }
    public string FieldValue { get; set; }
    public string FieldVisibleValue { get; set; }
    public string FieldVisibleValues { get; set; }
    public CustomFieldType FieldType { get; set; }
    public string FieldSubType { get; set; }
    public string FieldSubTypeName { get; set; }
    public bool IsOnlyDate { get; set; }
    public string Options { get; set; }
    public bool IsComment { get; set; }
    public bool IsPhoto { get; set; }
    public bool IsVideo { get; set; }
    public bool IsBarcode { get; set; }
    public bool IsSignature { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsRequired { get; set; }
    public bool IsVisible { get; set; }
    public string EnabledScript { get; set; }
    public string RequiredScript { get; set; }
    public string VisibleScript { get; set; }
    public bool IsAttachmentChanged { get; set; }
    public bool IsAttachmentEnabled { get; set; }
    public bool IsCommentEnabled { get; set; }
    public int UserId { get; set; }

    public PresaveInstanceFieldDto()
    {
    }

    /// <summary>
    /// presaveId must be the PrKey of an inserted PresaveInstancesTable row, so the draft row has
    /// to be inserted before its fields. UserId is not set here.
    /// </summary>
    public PresaveInstanceFieldDto(int presaveId, PresaveInstanceField data)
    {
        PresaveId = presaveId;
        FieldId = data.FieldId;
        FieldName = data.FieldName;
        InitialFieldName = data.InitialFieldName;
        FieldValue = data.FieldValue;
        FieldVisibleValue = data.FieldVisibleValue;
        // A null list stays null rather than becoming "null" text, so a null list and an empty
        // list come back as different values.
        FieldVisibleValues = data.FieldVisibleValues == null ? null : JsonConvert.SerializeObject(data.FieldVisibleValues);
        FieldType = data.FieldType;
        // An enum's ToString gives its member name, which Enum.TryParse in ReadSubType reads back.
        // A sub type that is not an enum is stored but always read back as null.
        FieldSubType = data.FieldSubType?.ToString();
        // The name is assembly-qualified so Type.GetType can load it. If the enum is renamed or
        // moved, stored rows lose their sub type.
        FieldSubTypeName = data.FieldSubType?.GetType().AssemblyQualifiedName;
        IsOnlyDate = data.IsOnlyDate;
        Options = data.Options == null ? null : JsonConvert.SerializeObject(data.Options);
        IsComment = data.IsComment;
        IsPhoto = data.IsPhoto;
        IsVideo = data.IsVideo;
        IsBarcode = data.IsBarcode;
        IsSignature = data.IsSignature;
        IsEnabled = data.IsEnabled;
        IsRequired = data.IsRequired;
        IsVisible = data.IsVisible;
        EnabledScript = data.EnabledScript;
        RequiredScript = data.RequiredScript;
        VisibleScript = data.VisibleScript;
        IsAttachmentChanged = data.IsAttachmentChanged;
        IsAttachmentEnabled = data.IsAttachmentEnabled;
        IsCommentEnabled = data.IsCommentEnabled;
    }

    /// <summary>
    /// PrKey, PresaveId and UserId stay on the row. The bean gets only the field data.
    /// </summary>
    public PresaveInstanceField ToPresaveInstanceField()
    {
        return new PresaveInstanceField
        {
            FieldId = FieldId,
            FieldName = FieldName,
            InitialFieldName = InitialFieldName,
            FieldValue = FieldValue,
            FieldVisibleValue = FieldVisibleValue,
            FieldVisibleValues = FieldVisibleValues == null ? null : JsonConvert.DeserializeObject<List<string>>(FieldVisibleValues),
            FieldType = FieldType,
            FieldSubType = ReadSubType(),
            IsOnlyDate = IsOnlyDate,
            Options = Options == null ? null : JsonConvert.DeserializeObject<List<string>>(Options),
            IsComment = IsComment,
            IsPhoto = IsPhoto,
            IsVideo = IsVideo,
            IsBarcode = IsBarcode,
            IsSignature = IsSignature,
            IsEnabled = IsEnabled,
            IsRequired = IsRequired,
            IsVisible = IsVisible,
            EnabledScript = EnabledScript,
            RequiredScript = RequiredScript,
            VisibleScript = VisibleScript,
            IsAttachmentChanged = IsAttachmentChanged,
            IsAttachmentEnabled = IsAttachmentEnabled,
            IsCommentEnabled = IsCommentEnabled
        };
    }

    /// <summary>
    /// Null when nothing was stored or the stored type is not an enum that can be found.
    /// </summary>
    private object ReadSubType()
    {
        // This Type.GetType overload returns null, without throwing, when the type cannot be
        // found.
        var type = FieldSubTypeName == null ? null : Type.GetType(FieldSubTypeName);
        // A null FieldSubType makes TryParse return false, so the result is null.
        return type is { IsEnum: true } && Enum.TryParse(type, FieldSubType, out var value) ? value : null;
    }
}
