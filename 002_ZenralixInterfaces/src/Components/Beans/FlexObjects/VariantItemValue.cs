/*
 * Node of an option tree: an id, a display text and a list of child nodes under "body". A node
 * with no children is a leaf, which FlexEnum treats as selectable. ToString gives compact JSON
 * keyed by the DataMember names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

// Данные для перечисления
[DataContract]
public class VariantItemValue
{
    private const string KeyItemValue = "v";

    [DataMember(Name = KeyItemId)]
    protected string _id;
    [DataMember(Name = KeyItemValue)]
    protected string _value;
    [DataMember(Name = KeyItemBody)]
    protected List<VariantItemValue> _body;

    public const string KeyItemId = "id";
    public const string KeyItemBody = "body";

    public VariantItemValue()
    {
        // Body starts as an empty list so that Add and FlexEnum's Body.Count check work on a new
        // node. Setting Body to null breaks both.
        _body = new List<VariantItemValue>();
    }

    public string Id
    {
        get => _id;
        set => _id = value;
    }

    public string Value
    {
        get => _value;
        set => _value = value;
    }

    public List<VariantItemValue> Body
    {
        get => _body;
        set => _body = value;
    }

    public override string ToString()
    {
        return JsonConvert.SerializeObject(this, Formatting.None);
    }

    public void Add(VariantItemValue element)
    {
        _body.Add(element);
    }
}
