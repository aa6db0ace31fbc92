/*
 * Enumeration element whose options form a tree of VariantItemValue entries, with the chosen entry
 * itself stored as Value. Setting from a string searches the tree for a leaf with that id.
 * SelectedId and ToString read the id and text back from the chosen entry, and HasSelectedVariant
 * checks the choice against the options list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

// Перечисляемое
[DataContract]
public class FlexEnum: FlexValue
{
    public const string KeyListItems = "options";

    [DataMember(Name = KeyListItems)]
    protected List<VariantItemValue> _options;

    public List<VariantItemValue> Options => _options;

    public string SelectedId
    {
        get
        {
            // Returns empty when nothing is chosen or when Value holds some other type.
            if (!(Value is VariantItemValue item))
            {
                return string.Empty;
            }
            
            return item.Id;
        }
    }

    public FlexEnum(string id, string name = "", bool mandatory = true, bool lockFlex = false,
        List<VariantItemValue> options = null): base(id, name, mandatory, lockFlex)
    {
        _type = FlexTypeString.GetValue(FlexType.Enum);
        // A null options list becomes an empty one, so Add and the search never meet null.
        _options = options ?? new List<VariantItemValue>();
    }

    public override FlexType GetFlexType()
    {
        return FlexType.Enum;
    }

    public override void SetValueFromString(string str)
    {
        SetValueFromStringEx(str, _options);
    }

    /// <summary>
    /// Depth-first walk in which entries with children are only descended into, so only leaves can
    /// be chosen. Matching does not stop at the first hit, so the last leaf with the id wins. With
    /// no match, Value stays unchanged.
    /// </summary>
    private void SetValueFromStringEx(string str, IList<VariantItemValue> options)
    {
        foreach (VariantItemValue element in options)
        {
            if (element.Body.Count == 0)
            {
                if (element.Id == str)
                {
                    Value = element;
                }
            }
            else
            {
                SetValueFromStringEx(str, element.Body);
            }
        }
    }

    public bool HasSelectedVariant()
    {
        if (!HasValue())
        {
            return false;
        }

        foreach (VariantItemValue item in _options)
        {
            // Only top-level options are compared, by ordinal id and text; nested Body entries are
            // not visited.
            if (IsEqual(item, (VariantItemValue)Value))
            {
                return true;
            }
        }

        return false;
    }

    public bool IsEqual(VariantItemValue value1, VariantItemValue value2)
    {
        return (string.CompareOrdinal(value1.Id, value2.Id) == 0) && (string.CompareOrdinal(value1.Value, value2.Value) == 0);
    }

    public void Add(VariantItemValue element)
    {
        _options.Add(element);
    }

    public override string ToString()
    {
        if (Value != null)
        {
            VariantItemValue val = (VariantItemValue)Value;
            return val.Value;
        }

        return string.Empty;
    }
}
