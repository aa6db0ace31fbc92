/*
 * Models one notification message with its title, text, target, record count, notified records,
 * status and owning co and view ids. The target enum travels as a string. Before serializing, the
 * enum's description is copied into _targetStr, and after deserializing, that string is mapped
 * back into _target. Status is the only property here that callers can set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;

[DataContract]
public class NotificationMessage {
    private const string KeyTitle = "title";
    private const string KeyText = "text";
    private const string KeyTarget = "target";
    private const string KeyCount = "count";
    private const string KeyRecords = "records";
    private const string KeyStatus = "status";
    private const string KeyGuid = "guid";
    private const string KeyCoId = "co_id";
    private const string KeyViewId = "view_id";

    /// <summary>
    /// Each object built with new starts with its own GUID string; a guid value in the payload
    /// replaces it.
    /// </summary>
    [DataMember(Name = KeyGuid)]
    protected string _guid = System.Guid.NewGuid().ToString();
    public string Guid { get => _guid; set => throw new InvalidOperationException(); }
    
    [DataMember(Name = KeyTitle)]
    protected string _title;
    public string Title { get => _title; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyText)]
    protected string _text;
    public string Text { get => _text; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyTarget)]
    private string _targetStr;
    protected NotificationInstanceTarget _target;
    public NotificationInstanceTarget Target { get => _target; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyCount)]
    protected int _count;
    /// <summary>
    /// RecordsCount comes from its own count key and is not derived from Records.
    /// </summary>
    public int RecordsCount { get => _count; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyRecords)]
    protected IList<NotifiedInstance> _records;
    /// <summary>
    /// Each read copies the stored list into a new read-only wrapper, so edits to the returned
    /// collection throw and never reach _records. A missing list is first stored as empty.
    /// </summary>
    public IList<NotifiedInstance> Records { get => (_records ??= new List<NotifiedInstance>()).ToList().AsReadOnly(); set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyStatus)]
    public NotificationStatus Status { get; set; }

    [DataMember(Name = KeyCoId)]
    protected int _coId;
    public int CoId { get => _coId; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyViewId)]
    protected int? _viewId;
    public int ViewId { get => _viewId ?? -1; set => throw new InvalidOperationException(); }

    [OnDeserialized]
    private void OnDeserializing(StreamingContext context) {
        // Only an exact, case-sensitive match with Form's description gives Form. Any other
        // string, including a missing target, gives View.
        _target = !object.Equals(_targetStr, NotificationInstanceTarget.Form.GetDescription()) ? NotificationInstanceTarget.View : NotificationInstanceTarget.Form;
    }

    [OnSerializing]
    private void OnSerializing(StreamingContext context) {
        _targetStr = _target.GetDescription();
    }
}
