/*
 * Abstract base for flex fields that hold one untyped value under the key "v". Subclasses set the
 * type string and turn text into a value through SetValueFromString.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

[DataContract]
public abstract class FlexValue : FlexBase
{
    public const string KeyValue = "v";

    [DataMember(Name = KeyValue)] protected object _value;

    public FlexValue(string id, string name = "", bool mandatory = false, bool lockFlex = false)
    {
        _id = id;
        _name = name;
        _mandatory = mandatory;
        _lock = lockFlex;
    }

    public virtual object Value { get => _value; set => _value = value; }

    /// <summary>
    /// IsEmpty and HasValue read the field directly, so they ignore any override of Value.
    /// </summary>
    public override bool IsEmpty()
    {
        return _value == null;
    }

    public bool HasValue()
    {
        return _value != null;
    }

    /// <summary>
    /// Calls Value.ToString() directly, so a null Value throws NullReferenceException unless a
    /// subclass overrides this method, as FlexNumeric and FlexTime do.
    /// </summary>
    public override string ToString()
    {
        return Value.ToString();
    }

    public abstract void SetValueFromString(string str);
}
