/*
 * Abstract base for flex form elements: it holds the serialized name, mandatory, lock, state and
 * type-tag fields and exposes them read-only. Each subclass reports its own FlexType and decides
 * what counts as empty.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

[DataContract]
public abstract class FlexBase : FlexObject
{
    // Свойства
    [DataMember(Name = KeyName)]
    protected string   _name;
    [DataMember(Name = KeyMandatory)]
    protected bool _mandatory;
    [DataMember(Name = KeyLock)]
    protected bool _lock;
    [DataMember(Name = KeyState)]
    protected int  _state;
    [DataMember(Name = KeyType)]
    protected string _type;

    public const string KeyName = "n";
    public const string KeyMandatory = "m";
    private const string KeyLock = "l";
    public const string KeyType = "t";
    private const string KeyState = "state";

    protected FlexBase() { }

    public string Name => _name;

    public bool Mandatory => _mandatory;

    public bool Lock => _lock;

    public int State => _state;

    /// <summary>
    /// FlexFolder counts an element as filled when this returns false.
    /// </summary>
    public abstract bool IsEmpty();

    public abstract FlexType GetFlexType();
}
