/*
 * Read-only comment on a record, filled from JSON through DataContract attributes or by derived
 * types through the protected fields; every public setter throws InvalidOperationException. Unlike
 * CustomAttachment, every field is a data member. created_at stays the raw string from the
 * payload, with no parsing callback.
 */
using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

[DataContract]
public class CustomComment
{
    private const string KeyId = "id";
    /// <summary>
    /// The comment body travels under the key text, not comment.
    /// </summary>
    private const string KeyComment = "text";
    private const string KeyParentId = "parent_id";
    private const string KeyFieldId = "field_id";
    private const string KeyCreatedBy = "created_by";
    private const string KeyCreatedAt = "created_at";
    private const string KeyStatus = "status";
    private const string KeyCoId = "co_id";
    private const string KeyCiId = "ci_id";
    
    [DataMember(Name = KeyId)]
    protected int _id;
    [DataMember(Name = KeyComment)]
    protected string _comment;
    [DataMember(Name = KeyParentId)]
    protected int _parentId;
    /// <summary>
    /// Nullable on the wire, so FieldId reads 0 when the payload has no field_id.
    /// </summary>
    [DataMember(Name = KeyFieldId)]
    protected int? _fieldId;
    [DataMember(Name = KeyCreatedBy)]
    protected string _createdBy;
    [DataMember(Name = KeyCreatedAt)]
    protected string _createdAt;
    /// <summary>
    /// Synced unless the payload or a derived type sets another status.
    /// </summary>
    [DataMember(Name = KeyStatus)]
    protected CustomCommentStatuses _status = CustomCommentStatuses.Synced;
    [DataMember(Name = KeyCoId)]
    protected int _coId;
    [DataMember(Name = KeyCiId)]
    protected int _ciId;
    
    public int Id
    {
        get => _id;
        set => throw new InvalidOperationException();
    }

    public string Comment
    {
        get => _comment;
        set => throw new InvalidOperationException();
    }

    public int ParentId
    {
        get => _parentId;
        set => throw new InvalidOperationException();
    }

    public int FieldId
    {
        get => _fieldId ?? default;
        set => throw new InvalidOperationException();
    }

    public string CreatedBy
    {
        get => _createdBy;
        set => throw new InvalidOperationException();
    }

    public string CreatedAt
    {
        get => _createdAt;
        set => throw new InvalidOperationException();
    }

    /// <summary>
    /// Status, CoId and CiId are virtual, so derived types may supply values from elsewhere instead
    /// of from these fields.
    /// </summary>
    public virtual CustomCommentStatuses Status
    {
        get => _status;
        set => throw new InvalidOperationException();
    }

    public virtual int CoId
    {
        get => _coId;
        set => throw new InvalidOperationException();
    }

    public virtual int CiId
    {
        get => _ciId;
        set => throw new InvalidOperationException();
    }
}
