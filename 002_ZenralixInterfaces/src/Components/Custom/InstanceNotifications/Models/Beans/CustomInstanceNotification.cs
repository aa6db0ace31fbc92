/*
 * Groups the notification messages for one co_id and view_id under an id. The getters fill in
 * gaps: a missing id becomes a fresh GUID string that is stored, so later reads return the same
 * one. Missing view and co ids read as -1, and a missing message list becomes an empty list that
 * is kept.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;

[DataContract]
public class CustomInstanceNotification {
    private const string KeyId = "id";
    private const string KeyViewId = "view_id";
    private const string KeyCoId = "co_id";
    private const string KeyMessages = "messages";

    [DataMember(Name = KeyId)]
    protected string _id;
    public string Id { get => _id ??= Guid.NewGuid().ToString(); set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyViewId)]
    protected int? _viewId;
    public int ViewId { get => _viewId ?? -1; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyCoId)]
    protected int? _coId;
    public int CoId { get => _coId ?? -1; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyMessages)]
    protected IList<NotificationMessage> _messages;
    public IList<NotificationMessage> Messages { get => _messages ??= new List<NotificationMessage>(); set => throw new InvalidOperationException(); }

    /// <summary>
    /// _time has no DataMember, so the contract neither writes nor reads it; Time stays 0 unless a
    /// derived class sets the field.
    /// </summary>
    protected long _time;
    public long Time { get => _time; set => throw new InvalidOperationException(); }
}
