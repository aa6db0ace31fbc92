/*
 * One reference-to-list entry of a form, holding ids for the entry, CoId, view and field plus a
 * view name, a name and a condition, all read from data members. The properties are read-only
 * because every setter throws InvalidOperationException.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Forms.Models.Beans;

[DataContract]
public class CustomFormReferenceToListItem
{
    private const string KeyId = "id";
    private const string KeyCoId = "co_id";
    private const string KeyViewId = "view_id";
    private const string KeyViewName = "view_name";
    private const string KeyFieldId = "field_id";
    private const string KeyName = "name";
    private const string KeyCondition = "condition";

    [DataMember(Name = KeyId)]
    protected long _id;

    [DataMember(Name = KeyCoId)]
    protected int _coId;

    [DataMember(Name = KeyViewId)]
    protected int _viewId;

    /// <summary>
    /// Not a data member, so serialization never fills it; unless this class or a subclass assigns
    /// it, it reads 0.
    /// </summary>
    protected int _count;

    [DataMember(Name = KeyViewName)]
    protected string? _viewName;
    
    [DataMember(Name = KeyFieldId)]
    protected int _fieldId;

    [DataMember(Name = KeyName)]
    protected string? _name;

    [DataMember(Name = KeyCondition)]
    protected string? _condition;
  
    #region Properties

    public long Id
    {
        get => _id;
        set => throw new System.InvalidOperationException();
    }

    public int CoId
    {
        get => _coId;
        set => throw new System.InvalidOperationException();
    }

    public int ViewId
    {
        get => _viewId;
        set => throw new System.InvalidOperationException();
    }

    public int Count
    {
        get => _count;
        set => throw new System.InvalidOperationException();
    }

    public string? ViewName
    {
        get => _viewName;
        set => throw new System.InvalidOperationException();
    }

    public int FieldId
    {
        get => _fieldId;
        set => throw new System.InvalidOperationException();
    }

    public string? Name
    {
        get => _name;
        set => throw new System.InvalidOperationException();
    }

    /// <summary>
    /// When no condition was deserialized, the getter stores "true" in the field, so a missing
    /// condition reads as "true" and the field keeps that value. If the getter ran before
    /// serialization, "true" is also written out.
    /// </summary>
    public string? Condition
    {
        get => _condition ??= "true";
        set => throw new System.InvalidOperationException();
    }

    #endregion
}
