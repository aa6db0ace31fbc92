/*
 * One record named in a notification message: its id, time, icon and a status that callers can
 * set.
 */
using System;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.InstanceNotifications.Models.Beans;

[DataContract]
public class NotifiedInstance {
    private const string KeyId = "id";
    private const string KeyTime = "time";
    private const string KeyIcon = "icon";
    private const string KeyStatus = "status";

    [DataMember(Name = KeyId)]
    protected int? _id;
    /// <summary>
    /// The field is nullable, so a missing id reads as -1 instead of 0.
    /// </summary>
    public int Id { get => _id ?? -1; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyTime)]
    protected long _time;
    public long Time { get => _time; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyIcon)]
    protected string _icon;
    public string Icon { get => _icon; set => throw new InvalidOperationException(); }

    [DataMember(Name = KeyStatus)]
    public NotificationStatus Status { get; set; }
}
