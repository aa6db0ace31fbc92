/*
 * Loose flex object holding a raw string value under key "v" plus an id. The value-and-id
 * constructor also starts an empty attribute list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

// Динамический вар-ый контрол
[DataContract]
public class FlexDynamic : FlexObject
{
    [DataMember(Name = KeyValue)]
    protected string _value;

    private const string KeyValue = "v";

    private FlexType _flexType;

    public FlexDynamic()
    { }

    public FlexDynamic(string value = "", string id = "")
    {
        _value = value;
        _id = id;
        _attributes = new List<FlexAttribute>();
    }

    public string Value => _value;

    public FlexType FlexType => _flexType;
}
