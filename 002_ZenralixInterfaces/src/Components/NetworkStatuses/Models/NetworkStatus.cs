/*
 * An abstract data-contract base that holds a numeric code and a message read from serialized
 * data; subclasses can set the protected fields, and the public properties only read them.
 */
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.NetworkStatuses.Models;

[DataContract]
public abstract class NetworkStatus
{
    private const string KeyCode = "code";
    private const string KeyMessage = "message";

    [DataMember(Name = KeyCode)] protected int _code;

    [DataMember(Name = KeyMessage)] protected string _message;

    public int Code => _code;
    public string Message => _message;

    protected NetworkStatus() { }
}
